/*
 * Holds one shared long constant, ALL_BACKUPS_ID, set to -1.
 */
namespace CalbeNex.BusinessLayer.Constants
{
    public static class Constants
    {
        public const long ALL_BACKUPS_ID = -1;
    }
}
