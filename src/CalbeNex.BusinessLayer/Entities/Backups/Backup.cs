/*
 * Builds the business-layer view of a stored backup definition from its database row. MapFrom
 * copies the scalar fields, turns the metadata rows into a name-to-value dictionary, reduces
 * sources to their paths and splits the tag text. Alerts, settings and filters go to their own
 * mappers, and each result is materialised into an array. The collection overload maps rows
 * lazily.
 */
using Duplicati.Library.Utility;
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    internal class Backup : IBackup
    {

        #region Public Properties

        public string ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string[] Tags { get; set; }

        /// <summary>
        /// This is the target URL that is used when a source does not have a specific target designated
        /// </summary>
        public string TargetURL { get; set; }

        public string TargetFolderPathPrefix { get; set; }

        /// <summary>
        /// The path on the file system where the database is located
        /// </summary>
        public string DBPath { get; set; }

        public bool Enabled { get; set; }

        public string[] Sources { get; set; }

        public IEnumerable<IAlert> Alerts { get; set; }

        public ICollection<ISetting> Settings { get; set; }

        public IFilter[] Filters { get; set; }

        public IDictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// True when ID contains a hyphen after its first character. "12" and "-1" give false,
        /// because for "-1" the hyphen sits at index 0, while "abc-1" gives true; a null ID gives
        /// false.
        /// </summary>
        public bool IsTemporary => ID != null && ID.IndexOf("-", StringComparison.Ordinal) > 0;

        #endregion Public Properties

        #region Public Methods

        public static Backup MapFrom(DAL.Entities.Backup model)
        {
            Backup mappedModel = new Backup
            {
                DBPath = model.DBPath,
                Description = model.Description,
                ID = model.ID.ToString()
            };

            // ToDictionary throws if two metadata rows share a name.
            mappedModel.Metadata = model.Metadata
                .ToDictionary(m => m.Name, m => m.Value);

            mappedModel.Name = model.Name;

            mappedModel.Sources = model.Sources
                .Select(s => s.Path)
                .ToArray();

            // Tags are stored one per line, and empty lines are dropped.
            mappedModel.Tags = model.Tags.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToArray();

            mappedModel.TargetURL = model.TargetURL;
            // MapFrom never fills the prefix, so it stays null here.
            mappedModel.TargetFolderPathPrefix = null;

            // ToArray runs the lazy child mapper now, so the result holds mapped objects rather
            // than a deferred query over the database entity.
            mappedModel.Alerts = Alert.MapFrom(model.Alerts).ToArray();

            mappedModel.Settings = Setting.MapFrom(model.Settings).ToArray();

            IFilter[] filters = Filter.MapFrom(model.Filters).ToArray();
            mappedModel.Filters = filters;

            mappedModel.Enabled = model.Enabled;
            return mappedModel;
        }

        public static IEnumerable<Backup> MapFrom(IEnumerable<DAL.Entities.Backup> dbModel)
        {
            return dbModel.Select(MapFrom);
        }

        #endregion Public Methods
    }
}
