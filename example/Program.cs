using System;
using Messaging;
using Messaging.Messages;

namespace Britetec.Utilities.Example
{
    /// <summary>
    /// The updater service's part, run once: reports this machine for each location, then checks each location
    /// for updates and runs those it finds, printing the messages meant for the tray window.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            MessageBus.Subscribe<ShowMessage>(m => Console.WriteLine(m.Message));
            MessageBus.Subscribe<BalloonMessage>(m => Console.WriteLine(m.Message));
            MessageBus.Subscribe<ErrorMessage>(m => Console.WriteLine(m.Error));

            var settings = new UpdaterSettings().Settings;
            Console.WriteLine($"Auto update: {settings.AutoUpdate}");

            var locationIds = FileHelper.GetLocationIds();
            foreach (var log in VtsService.ReportSystemVersion(locationIds))
                Console.WriteLine($"{log.Key}: transaction log {log.Value.TransactionLogId}");

            foreach (var locationId in locationIds)
            {
                var updates = UpdateHelper.CheckForUpdates(locationId, FileHelper.GetAssemblies(locationId));
                if (updates == null) continue;
                foreach (var update in updates)
                    Console.WriteLine($"{locationId}: {update.Software} {update.CurrentVersion} -> {update.NextVersion}");
                UpdateHelper.RunUpdates(updates);
            }
        }
    }
}
