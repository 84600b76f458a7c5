/*
 * A marker base for page models, plus the wrapper that templates receive, which adds shared style
 * colors and this library's assembly version beside the model.
 */
using System.Reflection;

namespace Calbenex.Library.TemplateRenderer.Models
{
    public abstract class TemplateModel
    {
    }

    public class TemplateModel<T> where T : TemplateModel
    {
        public readonly T Model;

        /// <summary>
        /// Static, so every wrapper shares one style instance.
        /// </summary>
        private static readonly TemplateStyle _style = new TemplateStyle();
        public TemplateStyle Style => _style;

        /// <summary>
        /// Read on each access from the assembly that contains this code.
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public TemplateModel(T model)
        {
            Model = model;
        }
    }

    public class TemplateStyle
    {
        private static readonly TemplateStyleColors _colors = new TemplateStyleColors();
        public TemplateStyleColors Colors => _colors;
    }

    public class TemplateStyleColors
    {
        public string Primary => "#0c7cad";
        public string Success => "#3ab02c";
        public string Error => "#c63f3f";
    }
}
