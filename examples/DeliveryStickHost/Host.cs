// Example host for the DeliveryStick plug-in: the services the host hands to a plug-in.
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace DeliveryStickHost
{
    /// <summary>
    /// The host's services: a log to the console, the change streams the host publishes on, its
    /// orders and products, its messages to the staff (the console) and its plug-ins menu.
    /// </summary>
    public sealed class Host : ILog, INotificationService, IOperationService
    {
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> kitchenOrders = new Subject<EntityChangedEventArgs<IKitchenOrder>>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> orders = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly TextWriter console;

        /// <summary>
        /// Serves <paramref name="orders"/> and <paramref name="products"/>, writing to <paramref name="console"/>.
        /// </summary>
        public Host(IDictionary<Guid, IOrder> orders, IEnumerable<IProduct> products, TextWriter console)
        {
            Orders = orders;
            Products = products.ToDictionary(p => p.Id);
            this.console = console;
        }

        /// <summary>
        /// The host's orders, by id.
        /// </summary>
        public IDictionary<Guid, IOrder> Orders { get; }

        /// <summary>
        /// The host's products, by id.
        /// </summary>
        public IDictionary<Guid, IProduct> Products { get; }

        /// <summary>
        /// The buttons plug-ins added to the plug-ins menu.
        /// </summary>
        public List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> MenuButtons { get; } = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();

        /// <summary>
        /// Every warning and notification shown to the staff, as "warning: MESSAGE" or "notification: MESSAGE".
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Sets the host's services for the plug-ins.
        /// </summary>
        public void Install()
        {
            PluginContext.Log = this;
            PluginContext.Notifications = this;
            PluginContext.Operations = this;
        }

        /// <summary>
        /// Publishes that a kitchen order changed.
        /// </summary>
        public void Publish(IKitchenOrder kitchenOrder)
        {
            kitchenOrders.OnNext(new EntityChangedEventArgs<IKitchenOrder>(EntityEventType.Updated, kitchenOrder));
        }

        /// <summary>
        /// Publishes that an order changed.
        /// </summary>
        public void Publish(IOrder order)
        {
            orders.OnNext(new EntityChangedEventArgs<IOrder>(EntityEventType.Updated, order));
        }

        /// <summary>
        /// Presses every plug-ins menu button.
        /// </summary>
        public void PressMenuButton()
        {
            foreach (var button in MenuButtons.ToList())
            {
                console.WriteLine("[menu] " + button.Caption);
                button.Callback((null, null));
            }
        }

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => kitchenOrders;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => orders;

        public void Info(string message) => Write("[log] " + message);

        public void Error(string message) => Write("[error] " + message);

        public void Error(string message, Exception exception) => Write("[error] " + message + " " + exception);

        public IOrder GetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out IOrder order) ? order : null;

        public IProduct GetProductById(Guid productId) => Products.TryGetValue(productId, out IProduct product) ? product : null;

        public void AddNotificationMessage(string message, string source) => Show("notification", source, message);

        public void AddWarningMessage(string message, string source) => Show("warning", source, message);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
        {
            var button = (caption, callback);
            lock (MenuButtons)
            {
                MenuButtons.Add(button);
            }
            return Disposable.Create(() => { lock (MenuButtons) { MenuButtons.Remove(button); } });
        }

        private void Show(string kind, string source, string message)
        {
            lock (Messages)
            {
                Messages.Add(kind + ": " + message);
            }
            Write("[" + kind + "] " + source + ": " + message);
        }

        private void Write(string line)
        {
            lock (console)
            {
                console.WriteLine(line);
            }
        }
    }
}
