using System;

namespace Calbenex.DAL.Entities
{
    /// <summary>
    /// Stores predefined maintenance actions that have been applied to the server database.
    /// </summary>
    public class MaintenanceAction
    {
        /// <summary>
        /// Row identifier of the maintenance action.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// The name of the action that occurred.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description of the maintenance action used.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Status of the maintenance action
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// The DateTime of when the maintenance action has been applied
        /// </summary>
        public DateTime ExecutionDate { get; set; }
        /// <summary>
        /// The version that applied the maintenance action
        /// </summary>
        public string AppliedByVersion { get; set; }
        /// <summary>
        /// Possible error message of the maintenance action
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
