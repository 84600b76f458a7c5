/*
 * Reads an exported backup from JSON into the concrete ImportExportBackup; writing is not
 * supported. A private converter class tells the JSON serializer which concrete class to create
 * for each interface-typed member, since an interface cannot be instantiated. The settings holding
 * these converters are built once and shared by every call.
 */
using System;
using Calbenex.Interfaces.BusinessLayer.Entities;
using Calbenex.Interfaces.BusinessLayer.Entities.Backups;
using Calbenex.Interfaces.Serialization;
using CalbeNex.BusinessLayer.Entities.Backups;
using Newtonsoft.Json;

namespace CalbeNex.BusinessLayer.Serialization.Backups
{
    /// <summary>
    /// Reads an exported backup from JSON; the interface-typed members are filled with this
    /// layer's Alert, Setting and Filter classes.
    /// </summary>
    internal class ImportExportBackupSerializer : ISerializer<IImportExportBackup>
    {
        /// <summary>
        /// Static and shared, because the converters keep no state between calls.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            Converters =
            {
                new ImplementationConverter<IAlert, Alert>(),
                new ImplementationConverter<ISetting, Setting>(),
                new ImplementationConverter<IFilter, Filter>()
            }
        };

        public IImportExportBackup Deserialize(string content)
        {
            return JsonConvert.DeserializeObject<ImportExportBackup>(content, _settings);
        }

        private class ImplementationConverter<TInterface, TImplementation> : JsonConverter
            where TImplementation : TInterface
        {
            /// <summary>
            /// With CanWrite false the serializer never uses this converter for writing, so
            /// WriteJson is not reached through it.
            /// </summary>
            public override bool CanWrite => false;

            /// <summary>
            /// Matches only the exact interface type; collections of that interface are still
            /// handled, because the serializer asks about each element's type.
            /// </summary>
            public override bool CanConvert(Type objectType) => objectType == typeof(TInterface);

            /// <summary>
            /// Reads the current token as the implementation type with the same serializer, so
            /// members nested inside it pass through the same converters.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => serializer.Deserialize<TImplementation>(reader);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                => throw new NotSupportedException();
        }
    }
}
