/*
 * Runs a repeating two-minute check of every IP printer and keeps Printer.UnavailablePrinters in
 * step with it. It warns when a printer goes down and notifies when one comes back;
 * driver-connected printers are not checked.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using Resto.Front.Api;
    using System.Timers;

    // Класс таймера
    public class Timer
    {
        /// <summary>
        /// Holds the running timer; each start call replaces it with a new one.
        /// </summary>
        private static System.Timers.Timer checkPrinterTimer;

        // Запуск таймеров для работы с принтерами
        public static void StartCheckPrintersStatusTimer()
        {
            // 120000 ms is two minutes; AutoReset makes it fire repeatedly rather than once.
            checkPrinterTimer = new System.Timers.Timer(120000);
            checkPrinterTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            checkPrinterTimer.AutoReset = true;
            checkPrinterTimer.Enabled = true;
        }
        
        /// <summary>
        /// Elapsed fires on a thread-pool thread and reads the same static maps and list that
        /// PrintLabel uses.
        /// </summary>
        private static void OnTimedEvent(object sender, ElapsedEventArgs eArg)
        {
            PluginContext.Log.Info("Check printers status:");
            foreach (var ip in Printer.Ips)
            {
                var status = "ALIVE";
                if (Printer.СheckPrinterAvailability(ip.Value)) 
                {
                    // Notifies only on a change from down to up, so a printer that stays up raises
                    // no message.
                    if (Printer.UnavailablePrinters.Contains(ip.Value))
                    { 
                        Printer.UnavailablePrinters.Remove(ip.Value);
                        PluginContext.Operations.AddNotificationMessage($"Устройство {ip.Key} доступно, возможность печати этикеток восстановлена!", "DeliveryStick Plugin");
                    }
                }
                else
                {
                    status = "DEAD";
                    // Warns only on a change from up to down, including IPs that PrintLabel has
                    // already marked.
                    if (!Printer.UnavailablePrinters.Contains(ip.Value)) 
                    {
                        Printer.UnavailablePrinters.Add(ip.Value);
                        PluginContext.Operations.AddWarningMessage($"Устройство {ip.Key} недоступно, печать этикеток невозможна!", "DeliveryStick Plugin");
                    }
                }
                PluginContext.Log.Info("Printer " + ip.Key + ":\"" + ip.Value + "\"  Status:" + status);
            }
        }
    }
}
