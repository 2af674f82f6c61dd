/*
 * Holds the printer routing tables and does all I/O with Zebra label printers through the Zebra
 * SDK. The constructor fills the static Ips and Names maps from configuration under the role keys
 * "Product", "Modifiers" and "Alc". It probes each printer once by opening and closing a
 * connection, then starts the status timer. PrintLabel, the check in Timer and the calibration
 * callback all read these maps, so they do nothing for a role until the constructor has run.
 * UnavailablePrinters is shared with Timer, which adds, removes and reports IPs in it.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using System.Collections.Generic;
    using System.Net.Sockets;
    using Resto.Front.Api;
    using System;
    using System.Text;
    using global::Zebra.Sdk.Comm;
    using global::Zebra.Sdk.Printer;
    using global::Zebra.Sdk.Printer.Discovery;
    using Properties;

    public class Printer : IDisposable
    {
        /// <summary>
        /// Read from configuration once at type initialization; a null or empty value leaves that
        /// role out of the maps.
        /// </summary>
        private static readonly string productUSBPrinterName = Configuration.Default.ProductUSBPrinterName;
        private static readonly string modifiersUSBPrinterName = Configuration.Default.ModifiersUSBPrinterName;
        private static readonly string beerUSBPrinterName = Configuration.Default.BeerPrinterUSB;
        private static readonly string productPrinterIp = Configuration.Default.ProductPrinterIp;
        private static readonly string modifiersPrinterIp = Configuration.Default.ModifiersPrinterId;
        private static readonly string beerPrinterIp = Configuration.Default.BeerPrinterIp;
        private static readonly string encoding = Configuration.Default.Encoding;

        /// <summary>
        /// Every TCP connection in this class, including probes and calibration, uses this single
        /// port.
        /// </summary>
        public static readonly int Port = Configuration.Default.DefaultPrinterPort;

        /// <summary>
        /// Role key to IP address; static, so shared by all instances and by Timer.
        /// </summary>
        public static Dictionary<string, string> Ips = new Dictionary<string, string>();
        public static Dictionary<string, string> Names = new Dictionary<string, string>();
        /// <summary>
        /// IPs known to be unreachable, kept free of duplicates by a Contains check before each
        /// Add, so one outage raises one warning from the timer.
        /// </summary>
        public static List<string> UnavailablePrinters = new List<string>();

        // Привязка ip к принтерам
        public Printer()
        {
            // Dictionary.Add throws on a key already present, so the constructor can run only once
            // per process without throwing here.
            if (!string.IsNullOrEmpty(productPrinterIp))
            {
                Ips.Add("Product", productPrinterIp);
            }

            if (!string.IsNullOrEmpty(modifiersPrinterIp))
            {
                Ips.Add("Modifiers", modifiersPrinterIp);
            }

            if (!string.IsNullOrEmpty(beerPrinterIp))
            {
                Ips.Add("Alc", beerPrinterIp);
            }

            if (!string.IsNullOrEmpty(productUSBPrinterName))
            {
                Names.Add("Product", productUSBPrinterName);
            }

            if (!string.IsNullOrEmpty(modifiersUSBPrinterName))
            {
                Names.Add("Modifiers", modifiersUSBPrinterName);
            }

            if (!string.IsNullOrEmpty(beerUSBPrinterName))
            {
                Names.Add("Alc", beerUSBPrinterName);
            }


            foreach (var ip in Ips)
            {
                try
                {
                    var printerConnection = new TcpConnection(ip.Value, Port);
                    // Connected is logged before Open, so it shows the state of the fresh
                    // connection object, not the probe result; a failed probe shows only as an
                    // error log.
                    PluginContext.Log.Info($"Ip Printer {ip.Key} - \"{ip.Value}\" Connected status: {printerConnection.Connected}");

                    try
                    {
                        // Opening and then closing in finally is only a startup reachability
                        // check; a failure is logged and the printer stays in the map.
                        printerConnection.Open();
                    }
                    catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException)
                    {
                        PluginContext.Log.Error(e.ToString());
                    }
                    finally
                    {
                        printerConnection.Close();
                    }
                }
                catch (Exception e)
                {
                    // Catches anything else, such as a failure creating the connection, so one bad
                    // printer does not stop probing the rest.
                    PluginContext.Log.Error(e.Message, e);
                }

            }

            foreach (var driverName in Names)
            {
                try
                {
                    Connection driverPrinterConnection = new DriverPrinterConnection(driverName.Value);
                    PluginContext.Log.Info($"USB Printer {driverName.Key} - \"{driverName.Value}\" Connected status: {driverPrinterConnection.Connected}");

                    try
                    {
                        driverPrinterConnection.Open();
                    }
                    catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException)
                    {
                        PluginContext.Log.Error(e.ToString());
                    }
                    finally
                    {
                        driverPrinterConnection.Close();
                    }

                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message, e);
                }
            }
            
            // Starts the two-minute check that keeps UnavailablePrinters current for the IP
            // printers.
            Timer.StartCheckPrintersStatusTimer();
        }

        // проверка доступности принтера
        public static bool СheckPrinterAvailability(string ip)
        {
            // Starts true, so a successful Open returns true. Only the four listed exception types
            // turn it false; any other propagates to the caller after finally closes the
            // connection.
            var check = true;
            Connection connection = null;
            try
            {
                connection = new TcpConnection(ip, Port);
                connection.Open();
            }
            catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException || e is AggregateException || e is SocketException)
            {
                check = false;
            }
            finally
            {
                connection?.Close();
            }
            return check;
        }

        // Печать, контроль печати недоступного устройства
        public static void PrintLabel(string type, string zplData)
        {
            try
            {
                // A role absent from both maps prints nothing and logs nothing.
                if (Ips.TryGetValue(type, out var printerIp))
                {
                    // Each label costs two TCP connections: one for the availability probe and one
                    // for the send.
                    if (СheckPrinterAvailability(printerIp)) SendZplOverTcp(zplData, printerIp);
                    else
                    {
                        PluginContext.Operations.AddWarningMessage($"Устройство {type} недоступно, печать этикеток невозможна!", "DeliveryStick Plugin");
                        PluginContext.Log.Info($"Cannot print stick - printer {printerIp} is unavailable.");
                        // Marking the IP here lets the timer announce recovery later without
                        // repeating the warning.
                        if (!UnavailablePrinters.Contains(printerIp)) UnavailablePrinters.Add(printerIp);
                    }
                }

                // This is not an else: a role configured with both an IP and a name prints on both
                // printers.
                if(Names.TryGetValue(type, out var printerName))
                {
                    SendZplOverUsb(zplData, printerName);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }
        // Отправка ZPL запроса
        private static void SendZplOverTcp(string zplData, string productPrinterIp)
        {
            // The bytes use the configured encoding name, while the USB path uses UTF-8, so the
            // same text can give different bytes on the two transports.
            Connection connection = null;
            try
            {
                connection = new TcpConnection(productPrinterIp, Port);
                PluginContext.Log.Info($"Printer connection: Connected:{connection.Connected}");
                connection.Open();
                // The hex dump logs every sent byte; for example, "^XA" appears as 5E-58-41 in any
                // ASCII-compatible encoding.
                PluginContext.Log.Info("Recived byte[]: " + BitConverter.ToString(Encoding.GetEncoding(encoding).GetBytes(zplData)));
                connection.Write(Encoding.GetEncoding(encoding).GetBytes(zplData));

            }
            catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException || e is AggregateException || e is SocketException)
            {
                PluginContext.Log.Error(e.Message, e);
                connection.Close();
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Opens the driver connection and sends the label; if the connection is still not
        /// Connected after Open, the label is dropped and only "Print canceled" is logged.
        /// </summary>
        private static void SendZplOverUsb(string zplData, string printerName)
        {
            // Construction and Open sit outside any try, so their exceptions reach the catch in
            // PrintLabel.
            Connection printerConnection = new DriverPrinterConnection(printerName);
            PluginContext.Log.Info($"Printer connection: Connected:{printerConnection.Connected}");
            printerConnection.Open();
            if (printerConnection.Connected)
            {
                try
                {
                    // 20000 ms is 20 seconds for both read limits.
                    printerConnection.MaxTimeoutForRead = 20000;
                    printerConnection.TimeToWaitForMoreData = 20000;
                    PluginContext.Log.Info("Recived byte[]: " + BitConverter.ToString(Encoding.UTF8.GetBytes(zplData)));
                    printerConnection.Write(Encoding.UTF8.GetBytes(zplData));
                }
                catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException || e is AggregateException || e is SocketException)
                {
                    PluginContext.Log.Error(e.Message, e);
                    printerConnection.Close();
                }
                finally
                {
                    printerConnection.Close();
                }
            }
            else PluginContext.Log.Info("Print canceled");
        }
        //Функция для обнаружения USB
        static private void FindPrinter()
        {
            try
            {
                // Logs driver-installed Zebra printers, then directly attached USB ones; it only
                // logs and changes no state.
                foreach (var printer in UsbDiscoverer.GetZebraDriverPrinters())
                {
                    PluginContext.Log.Info("Printer name: " + printer.PrinterName);
                    PluginContext.Log.Info("Printer adress: " + printer.Address);
                }
                foreach (var printer in UsbDiscoverer.GetZebraUsbPrinters())
                {
                    PluginContext.Log.Info("USB printer adress: " + printer.Address);
                }
            }
            catch (ConnectionException e)
            {
                PluginContext.Log.Error("Error discovering local printers: " + e.Message);
            }
            // Logged even after a discovery error, because the catch does not return.
            PluginContext.Log.Info("Done discovering local printers.");
        }

        // Калибровка принтеров
        public static void PrinterCalibrationTimerCallback(object state)
        {
            // Has the TimerCallback shape and ignores state. It calibrates each IP printer, then
            // each driver printer, with one connection per printer. Exceptions outside the two
            // caught types propagate out of the callback.
            PluginContext.Log.Info("Automatically printer calibration started.");
            foreach (var ip in Ips)
            {
                Connection printerConnection = new TcpConnection(ip.Value, Port);
                try
                {
                    printerConnection.Open();
                    ZebraPrinterFactory.GetInstance(printerConnection).Calibrate();
                    PluginContext.Log.Info($"Successfully calibrated IP printer - \"{ip.Value}\" : {ip.Key}.");
                }
                catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException)
                {
                    PluginContext.Log.Error(e.ToString());
                }
                finally
                {
                    printerConnection.Close();
                }
            }

            foreach (var driverName in Names)
            {
                Connection printerConnection = new DriverPrinterConnection(driverName.Value);
                try
                {
                    printerConnection.Open();
                    ZebraPrinterFactory.GetInstance(printerConnection).Calibrate();
                    PluginContext.Log.Info($"Successfully calibrated USB printer - \"{driverName.Value}\" : {driverName.Key}.");
                }
                catch (Exception e) when (e is ConnectionException || e is ZebraPrinterLanguageUnknownException)
                {
                    PluginContext.Log.Error(e.ToString());
                }
                finally
                {
                    printerConnection.Close();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
