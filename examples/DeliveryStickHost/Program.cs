// Example host for the DeliveryStick plug-in: does the POS host's part (services, plug-in start,
// published updates, menu button, stop) so the plug-in can run here.
using System.Collections.Specialized;
using System.ComponentModel;
using LormeDor.Front.Plugin.DeliveryStick;
using LormeDor.Front.Plugin.DeliveryStick.Properties;

namespace DeliveryStickHost
{
    /// <summary>
    /// <c>DeliveryStickHost INPUT.json [Setting=Value ...]</c>: sets the plug-in's settings (a list
    /// setting takes comma-separated values), sets the host's services over the input file, creates
    /// the plug-in (the host's licence check for the plug-in's module is not part of this example: it
    /// begins behind it), then reads commands from the standard
    /// input: <c>publish NAME</c> publishes the file's update NAME, <c>menu</c> presses the plug-in
    /// menu button, <c>quit</c> or the end of the input stops the plug-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args.Skip(1).Any(a => !a.Contains('=')))
            {
                Console.Error.WriteLine("usage: DeliveryStickHost INPUT.json [Setting=Value ...]");
                return 2;
            }
            foreach (string assignment in args.Skip(1))
            {
                Set(assignment.Substring(0, assignment.IndexOf('=')), assignment.Substring(assignment.IndexOf('=') + 1));
            }

            HostData data = HostData.Load(args[0]);
            Host host = new Host(data.OrdersById(), data.Products, Console.Out);
            host.Install();
            using (DeliveryStickPlugin plugin = new DeliveryStickPlugin())
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    string[] command = line.Trim().Split(' ', 2);
                    if (command[0] == "menu")
                    {
                        host.PressMenuButton();
                    }
                    else if (command[0] == "publish" && command.Length > 1 && data.Updates.SingleOrDefault(u => u.Name == command[1].Trim()) is UpdateData update)
                    {
                        Console.WriteLine("[host] publish " + update.Name);
                        if (update.KitchenOrder != null)
                        {
                            host.Publish(data.ToKitchenOrder(update.KitchenOrder));
                        }
                        else
                        {
                            host.Publish(host.Orders[update.Order.Value]);
                        }
                    }
                    else if (command[0].Length > 0)
                    {
                        Console.Error.WriteLine("unknown command: " + line);
                    }
                }
                Console.WriteLine("[host] stopping the plug-in");
            }
            Console.WriteLine("[host] plug-in disposed; menu buttons left: " + host.MenuButtons.Count);
            return 0;
        }

        private static void Set(string name, string value)
        {
            System.Configuration.SettingsProperty property = Configuration.Default.Properties[name] ?? throw new ArgumentException("unknown setting " + name);
            if (property.PropertyType == typeof(StringCollection))
            {
                StringCollection values = new StringCollection();
                values.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries));
                Configuration.Default[name] = values;
            }
            else
            {
                Configuration.Default[name] = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value);
            }
        }
    }
}
