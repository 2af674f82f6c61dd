/*
 * Adds one entry to the front's plugins menu. When pressed, it calibrates the Zebra printers
 * listed by Printer and prints a short ZPL test label on each, first the network printers and then
 * the driver-installed ones. Each printer gets its own connection, which is opened and closed
 * inside one try block, so a connection or language-detection failure on one printer is logged and
 * the loop moves on. The menu registration is kept as a disposable and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Resto.Front.Api;
using Resto.Front.Api.UI;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;

namespace LormeDor.Front.Plugin.DeliveryStick
{
    internal class Buttons : IDisposable
    {
        /// <summary>
        /// Holds the IDisposable returned for the menu button so that Dispose can release it.
        /// </summary>
        readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public Buttons()
        {
            // The host passes the callback its view manager and receipt printer as a tuple;
            // CalibratePrinter uses neither, taking its targets from Printer's Ips and Names
            // collections.
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(
                    "Калибровка принтеров",
                     CalibratePrinter));

        }



        private void CalibratePrinter((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            PluginContext.Log.Info("Printer calibration started.");
            foreach (var element in Printer.Ips)
            {
                // Each entry's Value is the host address and Printer.Port is the shared TCP port;
                // the Key appears only in the log line.
                Connection sender = new TcpConnection(element.Value, Printer.Port);
                try
                {
                    sender.Open();
                    // GetInstance detects the printer's control language and throws
                    // ZebraPrinterLanguageUnknownException if it cannot; the result is used only
                    // through ToolsUtil for Calibrate.
                    ToolsUtil toolsUtil = ZebraPrinterFactory.GetInstance(sender);
                    toolsUtil.Calibrate();
                    string zpl = string.Empty;
                    // ^XA and ^XZ bracket the format, ^LH moves the label origin to 100,150 dots,
                    // ^CW binds font alias T to a printer-stored TrueType file and ^CF makes it
                    // the 30x30 default.
                    zpl += "^XA";
                    zpl += "^LH100,150";
                    zpl += "^CWT,E:TT0003M_.FNT";
                    zpl += "^CFT,30,30";
                    // ^CI28 switches field data to UTF-8, which matches the Encoding.UTF8 bytes
                    // written below.
                    zpl += "^CI28";
                    zpl += "^FT0,0^FH^FDTesting 1 2 3^FS";
                    // ^FH lets field data carry bytes as underscore-prefixed hex pairs, so
                    // non-ASCII text travels as raw UTF-8 byte sequences.
                    zpl += "^FT0,50^FH^FD_D0_94_D0_BE _D1_81_D0_B2_D0_B8_D0_B4_D0_B0_D0_BD_D0_B8_D1_8F^FS";
                    // ^B3 renders this field as a Code 39 barcode.
                    zpl += "^FT0,100^B3^FDAAA001^FS";
                    zpl += "^XZ";
                    sender.Write(Encoding.UTF8.GetBytes(zpl));
                    PluginContext.Log.Info("USB Printer - \"" + element.Value + "\" is available for work with " + element.Key + ".");
                }
                catch (ConnectionException ex)
                {
                    // Only these two exception types are caught; either one is logged and the next
                    // printer is tried, and finally closes the connection in every case.
                    PluginContext.Log.Error(ex.ToString());
                }
                catch (ZebraPrinterLanguageUnknownException ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
                finally
                {
                    sender.Close();
                }
            }

            foreach (var element in Printer.Names)
            {
                // Same sequence as above, but the connection goes through the installed Windows
                // printer driver whose name is the entry's Value.
                Connection sender = new DriverPrinterConnection(element.Value);
                try
                {
                    sender.Open();
                    ToolsUtil toolsUtil = ZebraPrinterFactory.GetInstance(sender);
                    toolsUtil.Calibrate();
                    string zpl = string.Empty;
                    zpl += "^XA";
                    zpl += "^LH100,150";
                    zpl += "^CWT,E:TT0003M_.FNT";
                    zpl += "^CFT,30,30";
                    zpl += "^CI28";
                    zpl += "^FT0,0^FH^FDTesting 1 2 3^FS";
                    zpl += "^FT0,50^FH^FD_D0_94_D0_BE _D1_81_D0_B2_D0_B8_D0_B4_D0_B0_D0_BD_D0_B8_D1_8F^FS";
                    zpl += "^FT0,100^B3^FDAAA001^FS";
                    zpl += "^XZ";
                    sender.Write(Encoding.UTF8.GetBytes(zpl));
                    PluginContext.Log.Info("USB Printer - \"" + element.Value + "\" is available for work with " + element.Key + ".");
                }
                catch (ConnectionException ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
                catch (ZebraPrinterLanguageUnknownException ex)
                {
                    PluginContext.Log.Error(ex.ToString());
                }
                finally
                {
                    sender.Close();
                }
            }

        } 
         
        public void Dispose()
        {
            // Disposes every stored registration; the stack is iterated without being emptied.
            foreach (var disposable in _subscriptions)
            {
                disposable.Dispose();
            }
        }

    }
}
