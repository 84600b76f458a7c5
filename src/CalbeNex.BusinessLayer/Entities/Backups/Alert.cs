/*
 * Maps a stored alert row into a business-layer alert by copying the recipient and splitting the
 * stored trigger-level text into separate entries. The collection overload applies the single
 * mapper lazily to each row.
 */
using Calbenex.Interfaces.BusinessLayer.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using DAL = Calbenex.DAL;

namespace CalbeNex.BusinessLayer.Entities.Backups
{
    internal class Alert : IAlert
    {
        public string Recipient { get; set; }

        public IEnumerable<string> TriggerLevels { get; set; }

        public static Alert MapFrom(DAL.Entities.Alert dbModel)
        {
            return new Alert()
            {
                Recipient = dbModel.Recipient,
                TriggerLevels = dbModel.TriggerLevels.Split(new[] { Environment.NewLine },StringSplitOptions.RemoveEmptyEntries).ToArray()
            };
        }

        public static IEnumerable<Alert> MapFrom(IEnumerable<DAL.Entities.Alert> dbModel)
        {
            return dbModel.Select(MapFrom);
        }

    }
}
