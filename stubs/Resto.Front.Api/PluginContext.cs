// Stand-in for the POS host's plug-in API (the host program can't be had here): the services the
// host hands to a plug-in. The host (or a test) sets them before it creates the plug-in.
using System;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// The host's services as a plug-in sees them.
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// The host's log.
        /// </summary>
        public static ILog Log { get; set; }

        /// <summary>
        /// Change streams of the host's entities.
        /// </summary>
        public static INotificationService Notifications { get; set; }

        /// <summary>
        /// Reads of the host's data and the host's user interface calls.
        /// </summary>
        public static IOperationService Operations { get; set; }

        /// <summary>
        /// Where the plug-in may keep its files.
        /// </summary>
        public static IIntegrationService Integration { get; set; }
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Writes an information line.
        /// </summary>
        void Info(string message);

        /// <summary>
        /// Writes an error line.
        /// </summary>
        void Error(string message);

        /// <summary>
        /// Writes an error line with its exception.
        /// </summary>
        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Change streams of the host's entities.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// A kitchen order was created or changed.
        /// </summary>
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }

        /// <summary>
        /// An order was created or changed.
        /// </summary>
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    /// <summary>
    /// Reads of the host's data and the host's user interface calls.
    /// </summary>
    public interface IOperationService
    {
        /// <summary>
        /// The order with that id.
        /// </summary>
        IOrder GetOrderById(Guid orderId);

        /// <summary>
        /// The product with that id.
        /// </summary>
        IProduct GetProductById(Guid productId);

        /// <summary>
        /// Shows a notification to the staff.
        /// </summary>
        void AddNotificationMessage(string message, string source);

        /// <summary>
        /// Shows a warning to the staff.
        /// </summary>
        void AddWarningMessage(string message, string source);

        /// <summary>
        /// Adds a button to the host's plug-ins menu; disposing the result removes it.
        /// </summary>
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
    }

    /// <summary>
    /// Where the plug-in may keep its files.
    /// </summary>
    public interface IIntegrationService
    {
        /// <summary>
        /// The plug-in's data folder.
        /// </summary>
        string GetDataStorageDirectoryPath();
    }

    /// <summary>
    /// A plug-in the host creates at start and disposes at stop.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>
    /// The receipt printer the host hands to a menu button.
    /// </summary>
    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module a plug-in needs; the host loads the plug-in only under that licence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        /// <summary>
        /// Names the licence module.
        /// </summary>
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        /// <summary>
        /// The licence module's id.
        /// </summary>
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.UI
{
    /// <summary>
    /// The host's window manager that a menu button receives.
    /// </summary>
    public interface IViewManager
    {
    }
}
