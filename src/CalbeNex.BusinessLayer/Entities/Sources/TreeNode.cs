/*
 * Holds one node of a folder tree as settable properties; each new node starts as an unchecked
 * folder with the parent icon class.
 */
namespace CalbeNex.BusinessLayer.Entities.Sources
{
    public class TreeNode
    {
        public string text { get; set; }
        public string id { get; set; }
        public string cls { get; set; }
        public string iconCls { get; set; }
        public bool check { get; set; }
        public bool leaf { get; set; }
        public string resolvedpath { get; set; }
        public bool hidden { get; set; }
        public bool symlink { get; set; }

        /// <summary>
        /// leaf, hidden and symlink keep the default false, and the other strings start null.
        /// </summary>
        public TreeNode()
        {
            cls = "folder";
            iconCls = "x-tree-icon-parent";
            check = false;
        }
    }
}
