/*
 * Drives the plug-in end to end. Each test builds a PluginRun, which loads a private copy of the
 * plug-in assembly, writes its settings, installs a Host fed from orders.json, and listens as a
 * printer on a free port. Tests publish named updates or hand-built kitchen orders through the
 * Host. They then check the label texts the printer received, the host's messages and its menu
 * buttons. Labels are told apart by their name field (Names) or by a layout mark inside the label.
 * Every wait is a bounded poll, and disposing a run stops both the plug-in and the printer.
 */
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using DeliveryStickHost;
using LormeDor.Front.Plugin.DeliveryStick;
using LormeDor.Front.Plugin.DeliveryStick.Properties;
using PrinterStandIn;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Xunit;

namespace DeliveryStick.Tests
{
    /// <summary>
    /// The plug-in as the host drives it (the example host's services over its input file) against
    /// a stand-in printer on 127.0.0.1. The plug-in keeps one port for all printers, so a test
    /// points the printers it checks (roles) at the one stand-in and leaves the others unset.
    /// </summary>
    public sealed class PluginTests
    {
        /// <summary>
        /// All three printer role settings; a run given All points each of them at 127.0.0.1.
        /// </summary>
        private const string All = "ProductPrinterIp,ModifiersPrinterId,BeerPrinterIp";
        /// <summary>
        /// Loaded once for all tests: the orders, the products and the named updates that Publish
        /// looks up.
        /// </summary>
        private static readonly HostData Data = HostData.Load(Path.Combine(AppContext.BaseDirectory, "orders.json"));
        /// <summary>
        /// Two kitchen sections; PluginRun writes Bar's id into BeerCookingPlace, and Bar items go
        /// to the beer printer in LabelChoice.
        /// </summary>
        private static readonly Section Hot = new Section(new Guid("20000000-0000-0000-0000-000000000001"));
        private static readonly Section Bar = new Section(new Guid("20000000-0000-0000-0000-000000000002"));
        /// <summary>
        /// Kitchen orders built in the tests refer to this order id, and LabelChoice expects it to
        /// be treated as a delivery order, since non-delivery orders print nothing.
        /// </summary>
        private static readonly Guid DeliveryOrderId = new Guid("30000000-0000-0000-0000-000000000001");

        /// <summary>
        /// One plug-in over one stand-in printer. Each run loads its own copy of the plug-in
        /// assembly: the plug-in reads its settings into statics once, as the host loads it once.
        /// </summary>
        private sealed class PluginRun : IDisposable
        {
            /// <summary>
            /// Receives the host's log, read back through Log.
            /// </summary>
            private readonly StringWriter log = new StringWriter();

            public PluginRun(string roles, params (string Name, object Value)[] settings)
            {
                // Port 0 lets the printer listen on any free port, and RawPort then gives that
                // port back for DefaultPrinterPort.
                Printer = Start(0);
                Host = new Host(Data.OrdersById(), Data.Products, log);
                // A fresh load context gives this run its own statics, Configuration.Default among
                // them, so settings written here reach only this copy.
                Copy = new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(DeliveryStickPlugin).Assembly.Location);
                // Configuration is reached by reflection through the copy's type, because the
                // test's compiled reference points at the assembly in the default context.
                var configuration = (System.Configuration.SettingsBase)Copy.GetType(typeof(Configuration).FullName).GetProperty("Default").GetValue(null);
                configuration["DefaultPrinterPort"] = Printer.RawPort;
                configuration["TakeAwayGuid"] = new Guid("10000000-0000-0000-0000-000000000006");
                configuration["BeerCookingPlace"] = new StringCollection { Bar.Id.ToString() };
                // One hour by default, so calibration only runs within a test that passes a lower
                // CalibrationTimeout.
                configuration["CalibrationTimeout"] = 3600000;
                // Roles are given comma-separated, as in All.
                foreach (string role in roles.Split(','))
                {
                    configuration[role] = "127.0.0.1";
                }
                // Extra settings are written after the defaults and roles, so they can override
                // any of them.
                foreach (var (name, value) in settings)
                {
                    configuration[name] = value;
                }
                // The host is installed before the plug-in is created, since the first test finds
                // the load log and the menu button right after construction.
                Host.Install();
                Plugin = (IFrontPlugin)Activator.CreateInstance(Copy.GetType(typeof(DeliveryStickPlugin).FullName));
            }

            /// <summary>
            /// Settable, so a test can put a new printer on the same port after disposing the
            /// first.
            /// </summary>
            public StandInPrinter Printer { get; set; }

            public Host Host { get; }

            public Assembly Copy { get; }

            public IFrontPlugin Plugin { get; }

            public string Log => log.ToString();

            public static StandInPrinter Start(int port)
            {
                var printer = new StandInPrinter(PrinterState.Load(PrinterState.DefaultSettingsFile));
                printer.Start(port, 0);
                return printer;
            }

            /// <summary>
            /// Single throws if the name is missing or repeated. A kitchen order in the update is
            /// converted and published as such; otherwise the host's order with the given id is
            /// published.
            /// </summary>
            public void Publish(string update)
            {
                UpdateData data = Data.Updates.Single(u => u.Name == update);
                if (data.KitchenOrder != null)
                {
                    Host.Publish(Data.ToKitchenOrder(data.KitchenOrder));
                }
                else
                {
                    Host.Publish(Host.Orders[data.Order.Value]);
                }
            }

            /// <summary>
            /// The labels printed, once at least <paramref name="expected"/> are there and no more come.
            /// </summary>
            public List<string> Labels(int expected)
            {
                // With expected 0 the wait ends at once, but the 300 ms sleep still runs, so late
                // labels are caught; tests use Labels(0) to assert that nothing printed.
                WaitFor(() => Printer.State.Labels.Count >= expected);
                Thread.Sleep(300);
                // Copied under the printer's lock, since labels can be added from the printer's
                // own threads meanwhile.
                lock (Printer.State.SyncRoot)
                {
                    return Printer.State.Labels.ToList();
                }
            }

            public void Dispose()
            {
                Plugin.Dispose();
                Printer.Dispose();
            }
        }

        /// <summary>
        /// Polls every 50 ms, up to 100 times (about 5 s). On timeout it returns quietly and leaves
        /// the failure to the caller's assertions.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        private static string Names(IEnumerable<string> labels)
        {
            // In each label, takes the text of the first ^FD…^FS field that starts with an
            // uppercase Latin letter, or an empty string if none matches. For example, two borscht
            // labels give "Borscht,Borscht".
            return string.Join(",", labels.Select(l => Regex.Match(l, @"\^FD([A-Z][A-Za-z ]*)\^FS").Groups[1].Value));
        }

        [Fact]
        public void LoadLogsConfigurationProbesPrintersAndAddsMenuButton()
        {
            using var run = new PluginRun(All);

            // The load log lists each printer setting with the result of probing it.
            Assert.Contains("Ip Printer Product - \"127.0.0.1\" Connected status: False", run.Log);
            Assert.Contains("DefaultPrinterPort: " + run.Printer.RawPort, run.Log);
            Assert.Contains("Plugin has been successfully launched.", run.Log);
            Assert.DoesNotContain("[error]", run.Log);
            Assert.Equal("Калибровка принтеров", Assert.Single(run.Host.MenuButtons).Caption);
        }

        [Theory]
        [InlineData("ProductPrinterIp", "Borscht,Borscht")]
        [InlineData("ModifiersPrinterId", "Sour cream,Garlic sauce")]
        [InlineData("BeerPrinterIp", "Lager")]
        public void DeliveryItemsTurningReadyPrintOnTheirPrinter(string role, string names)
        {
            // Only the role under test points at the printer, so every label counted here comes
            // from that role.
            using var run = new PluginRun(role);
            run.Publish("delivery-ready");

            // Waits for as many labels as there are names, e.g. two for "Borscht,Borscht".
            Assert.Equal(names, Names(run.Labels(names.Split(',').Length)));
        }

        [Fact]
        public void UpdateOfPrintedItemsPrintsOnlyTheNewlyReadyOne()
        {
            using var run = new PluginRun("ProductPrinterIp");
            run.Publish("delivery-ready");
            // Waits for the first two labels so the second update is handled after the first.
            run.Labels(2);
            run.Publish("delivery-again");

            // Three labels in all: the two from before plus the one newly ready item, with the
            // already printed items not repeated.
            Assert.Equal("Borscht,Borscht,Pelmeni", Names(run.Labels(3)));
        }

        [Fact]
        public void KitchenOrderNotForDeliveryPrintsNothing()
        {
            using var run = new PluginRun(All);
            run.Publish("dine-in-ready");

            // The dine-in kitchen order isn't for a delivery order, so even with every role set no
            // label arrives.
            Assert.Empty(run.Labels(0));
        }

        [Fact]
        public void TakeawayModifierPrintsTheItemAndItsOtherModifiers()
        {
            using var run = new PluginRun(All);
            run.Publish("takeaway");

            // Every role points at the one printer here, so both labels are seen whichever role
            // prints each.
            Assert.Equal("Pelmeni,Sour cream", Names(run.Labels(2)));
        }

        [Fact]
        public void PrinterDownWarnsOnceThenStatusTimerNotifiesWhenUp()
        {
            using var run = new PluginRun("ProductPrinterIp");
            int port = run.Printer.RawPort;
            // The printer is gone before the update, so the plug-in finds it down when it tries to
            // print.
            run.Printer.Dispose();
            run.Publish("delivery-late");
            // A new printer on the same port brings the device back for the status check to find.
            run.Printer = PluginRun.Start(port);
            // The status timer is a private static of the copy's Timer type, reached by
            // reflection. A 100 ms interval brings the recheck within the wait.
            var statusTimer = (System.Timers.Timer)run.Copy.GetType("LormeDor.Front.Plugin.DeliveryStick.Timer")
                .GetField("checkPrinterTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            statusTimer.Interval = 100;
            WaitFor(() => run.Host.Messages.Count >= 2);
            Thread.Sleep(300);

            // One warning and then one notification: the warning isn't repeated while the printer
            // stays down.
            Assert.Equal(new[]
            {
                "warning: Устройство Product недоступно, печать этикеток невозможна!",
                "notification: Устройство Product доступно, возможность печати этикеток восстановлена!",
            }, run.Host.Messages);
            // The items that arrived while the printer was down aren't printed once it is back.
            Assert.Empty(run.Labels(0));
        }

        /// <summary>
        /// A calibration takes over half a second (the language query waits 500 ms for more data):
        /// with a shorter period the timer's calls pile up on the thread pool, and on a busy machine
        /// the stand-in's own reads wait behind them past any bound.
        /// </summary>
        [Fact]
        public void CalibrationTimerCalibratesAndMenuButtonAlsoPrintsTestLabel()
        {
            using var run = new PluginRun("ProductPrinterIp", ("CalibrationTimeout", 1000));
            WaitFor(() => run.Printer.State.Calibrations > 0);
            // Calibration on its own prints no label.
            Assert.Empty(run.Labels(0));

            int calibrations = run.Printer.State.Calibrations;
            // The menu button calibrates again as well as printing the test label, hence the
            // higher count checked below.
            run.Host.PressMenuButton();

            Assert.Contains("^FDTesting 1 2 3^FS", Assert.Single(run.Labels(1)));
            Assert.True(run.Printer.State.Calibrations > calibrations);
        }

        [Fact]
        public void DisposeRemovesMenuButtonAndStopsHandlersAndCalibration()
        {
            // A 200 ms period would calibrate again during the checks if the timer were still
            // running after Dispose.
            using var run = new PluginRun(All, ("CalibrationTimeout", 200));
            // Disposed before the using block ends, so the checks below see the plug-in after
            // Dispose.
            run.Plugin.Dispose();
            int calibrations = run.Printer.State.Calibrations;
            run.Publish("delivery-ready");

            Assert.Empty(run.Host.MenuButtons);
            Assert.Empty(run.Labels(0));
            // Labels(0) has just slept 300 ms, longer than the 200 ms period, so a running timer
            // would have raised the count.
            Assert.Equal(calibrations, run.Printer.State.Calibrations);
        }

        /// <summary>
        /// Which printer, layout (a mark of it) and how many copies one ready kitchen item of a
        /// delivery order gets.
        /// </summary>
        [Theory]
        [InlineData("dish", 1.5, null, "ProductPrinterIp", "^LH85,10", 2)]
        [InlineData("dish", 1, "Сonfigpring300dpiProduct", "ProductPrinterIp", "^LH1,53", 1)]
        [InlineData("beer", 1, "Сonfigpring300dpiProduct", "BeerPrinterIp", "^FWR", 1)]
        [InlineData("modifier product", 2, null, "ModifiersPrinterId", "^LH35,20^CWT,E:TT0003M_.FNT^CFT,50,50^CI28^FT90,100", 2)]
        [InlineData("modifier", 1, "Сonfigpring300dpiModifire", "ModifiersPrinterId", "^LH35,20^CWT,E:TT0003M_.FNT^CFT,50,50^CI28^FT70,147", 1)]
        [InlineData("nested modifier", 1, "SmokeСonfigpring300dpiModifire", "ModifiersPrinterId", "^LH35,45", 1)]
        [InlineData("nested modifier", 3, "NoqrModifireprint300dpi", "ModifiersPrinterId", "^LH35,50", 3)]
        public void LabelChoice(string kind, double amount, string switchOn, string role, string layout, int copies)
        {
            // switchOn names a boolean setting turned on for this row; null keeps the defaults.
            using var run = switchOn == null ? new PluginRun(role) : new PluginRun(role, (switchOn, true));
            var dish = Data.Products.Single(p => p.Name == "Borscht");
            var modifier = Data.Products.Single(p => p.Name == "Garlic sauce");
            var ready = KitchenOrderItemProcessingStatus.Ready;
            // kind picks the item: a dish in Hot or Bar, the modifier product placed as a dish, a
            // lone modifier, or an idle dish whose one ready modifier carries the amount.
            IKitchenOrderItem item = kind switch
            {
                "dish" => new KitchenProduct(Guid.NewGuid(), dish, (decimal)amount, Hot, ready, null, new List<IKitchenOrderModifierItem>()),
                "beer" => new KitchenProduct(Guid.NewGuid(), dish, (decimal)amount, Bar, ready, null, new List<IKitchenOrderModifierItem>()),
                "modifier product" => new KitchenProduct(Guid.NewGuid(), modifier, (decimal)amount, Hot, ready, null, new List<IKitchenOrderModifierItem>()),
                "modifier" => new KitchenModifier(Guid.NewGuid(), modifier, (decimal)amount, ready, null),
                _ => new KitchenProduct(Guid.NewGuid(), dish, 1, Hot, KitchenOrderItemProcessingStatus.Idle, null,
                    new List<IKitchenOrderModifierItem> { new KitchenModifier(Guid.NewGuid(), modifier, (decimal)amount, ready, null) }),
            };
            run.Host.Publish(new KitchenOrder(Guid.NewGuid(), DeliveryOrderId, new List<IKitchenOrderItem> { item }));

            // In every row, copies is the amount rounded up: 1.5 gives 2, and 3 gives 3.
            List<string> labels = run.Labels(copies);
            // Labels waits for at least that many, so this checks that no extra label came.
            Assert.Equal(copies, labels.Count);
            Assert.All(labels, label => Assert.Contains(layout, label));
        }

        /// <summary>
        /// Each modifier layout prints the production date between its caption and the shelf
        /// life, and calories per 100 g as its caption says.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("Сonfigpring300dpiModifire")]
        [InlineData("SmokeСonfigpring300dpiModifire")]
        [InlineData("NoqrModifireprint300dpi")]
        public void ModifierStickerDateUnderItsCaptionAndCaloriesPer100g(string switchOn)
        {
            // switchOn names a boolean setting turned on for this row; null keeps the defaults.
            using var run = switchOn == null ? new PluginRun("ModifiersPrinterId") : new PluginRun("ModifiersPrinterId", (switchOn, true));
            // A fixed production time, so its printed text is known in advance.
            var modifier = new KitchenModifier(Guid.NewGuid(), Data.Products.Single(p => p.Name == "Garlic sauce"), 1,
                KitchenOrderItemProcessingStatus.Ready, new DateTime(2025, 5, 3, 12, 30, 0));
            run.Host.Publish(new KitchenOrder(Guid.NewGuid(), DeliveryOrderId, new List<IKitchenOrderItem> { modifier }));

            // Splits the label at ^FS and keeps the fields with ^FD. Each field becomes the y of
            // its last ^FT position and the text after ^FD.
            var fields = Assert.Single(run.Labels(1)).Split("^FS").Where(f => f.Contains("^FD")).Select(f => (
                Y: int.Parse(Regex.Matches(f, @"\^FT\d+,(\d+)").Last().Groups[1].Value),
                Text: Regex.Replace(f.Substring(f.IndexOf("^FD") + 3), "(_[0-9a-f]{2})+", m => System.Text.Encoding.UTF8.GetString(
                    m.Value.Split('_', StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray())))).ToList();
            int Y(string text) => fields.Single(f => f.Text.StartsWith(text)).Y;
            // The date's y must lie strictly between the y of the production caption and the y of
            // the shelf-life caption.
            Assert.InRange(Y("03-05-25 12:30"), Y("Дата и время производства:") + 1, Y("Срок хранения:") - 1);
            // No field may give calories per 1 g.
            Assert.DoesNotContain(fields, f => f.Text.Contains("/1г"));
        }
    }
}
