/*
 * Holds one change journal record tied to a fileset: the volume name, journal ID, next USN and a
 * configuration hash; DeleteRemoteVolume removes these rows by FilesetID.
 */
namespace Calbenex.DAL.Backup.Entities
{
    // https://github.com/duplicati/duplicati/blob/f49f6c01e823f6f36b7e8dad9569f0caae01478a/Duplicati/Library/Main/Database/LocalDatabase.cs
    public class ChangeJournalData
    {
        public long ID { get; set; }
        public long FilesetID { get; set; }
        public string VolumeName { get; set; }
        public long JournalID { get; set; }
        public long NextUSN { get; set; }
        public string ConfigHash { get; set; }
    }
}
