/*
 * Front plugin that prints a label for each order item once it qualifies. Kitchen items of
 * delivery orders qualify when they reach the Ready status, and order items qualify when they
 * carry a modifier whose product Id equals the configured TakeAwayGuid. Both change handlers share
 * one list of recorded item Ids, so an item recorded by either path is skipped by both afterwards.
 * The constructor also registers the calibration menu button and a timer that repeatedly invokes
 * Printer's calibration callback. Everything created is pushed onto a stack and disposed in
 * reverse order, and unhandled aggregate and task exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;

using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

using LormeDor.Front.Plugin.DeliveryStick.Properties;

namespace LormeDor.Front.Plugin.DeliveryStick
{
    [PluginLicenseModuleId(21016318)]
    public sealed class DeliveryStickPlugin : IFrontPlugin
    {
        private readonly Printer _printer;
        private readonly System.Threading.Timer _calibrationTimer;

        /// <summary>
        /// Disposables are pushed in creation order (printer, kitchen subscription, order
        /// subscription, buttons, timer), so Dispose pops the timer first and the Printer last.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Ids of items already passed to ReadyForPrint, shared by both handlers; this class only
        /// ever adds to it, and Contains scans the list linearly.
        /// </summary>
        private readonly List<Guid> printedDeliveryProduct = new List<Guid>();
        /// <summary>
        /// Read once, when the field initializers run before the constructor body.
        /// </summary>
        private readonly Guid takeAwayGuid = Configuration.Default.TakeAwayGuid;

        public DeliveryStickPlugin()
        {
            // A failure while building the printer, subscriptions, button or timer is logged and
            // swallowed. The global exception handlers and the configuration dump below still run,
            // and whatever was pushed before the failure is still released by Dispose.
            try
            {
                _printer = new Printer() ;
                _subscriptions.Push(_printer);
                
                // Only Updated events reach the handlers; other event types are filtered out here.
                var h1 =
                PluginContext.Notifications.KitchenOrderChanged
                    .Where(d => d.EventType == EntityEventType.Updated)
                    .Subscribe(HandlerKitchenOrderChanged);
                var orderHik =
                PluginContext.Notifications.OrderChanged
                    .Where(d => d.EventType == EntityEventType.Updated)
                    .Subscribe(HandlerTakeAwayOrder);

                _subscriptions.Push(h1);
                _subscriptions.Push(orderHik);
                var buttons = new Buttons();
                _subscriptions.Push(buttons);
                // The due time and the period are both CalibrationTimeout, so the first callback
                // fires one timeout after start and then repeats at that interval.
                _calibrationTimer = new System.Threading.Timer(Printer.PrinterCalibrationTimerCallback, null, Configuration.Default.CalibrationTimeout, Configuration.Default.CalibrationTimeout);
                _subscriptions.Push(_calibrationTimer);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException += UnhandledTaskExceptionHandler;
            PluginContext.Log.Info("Configuration:");
            PluginContext.Log.Info($"DefaultPrinterPort: {Configuration.Default.DefaultPrinterPort}");
            PluginContext.Log.Info("ProductPrinterIp: " + Configuration.Default.ProductPrinterIp);
            PluginContext.Log.Info("ModifiersPrinterIp: " + Configuration.Default.ModifiersPrinterId);
            PluginContext.Log.Info("BeerPrinterIp: " + Configuration.Default.BeerPrinterIp);
            PluginContext.Log.Info("ModifiersUSBPrinterName: " + Configuration.Default.ModifiersUSBPrinterName);
            PluginContext.Log.Info("ProductUSBPrinterName: " + Configuration.Default.ProductUSBPrinterName);
            PluginContext.Log.Info("BeerPrinterUSB " + Configuration.Default.BeerPrinterUSB);
            PluginContext.Log.Info($"Сonfigpring300dpiProduct: {Configuration.Default.Сonfigpring300dpiProduct}");
            PluginContext.Log.Info($"Сonfigpring300dpiModifire {Configuration.Default.Сonfigpring300dpiModifire}");
            PluginContext.Log.Info("Plugin has been successfully launched.");
                    
        }
        /// <summary>
        /// This path decides by modifiers rather than kitchen status: a product item qualifies when
        /// any assigned modifier's product is the take-away product, and a compound item when any
        /// common modifier's product is. The Id is recorded only after ReadyForPrint returns, so an
        /// exception leaves the item unrecorded. It also skips the remaining items of this event
        /// and lets the next update retry them.
        /// </summary>
        private void HandlerTakeAwayOrder(EntityChangedEventArgs<IOrder> obj)
        {
            IOrder order = obj.Entity;
            try
            {
                if (order.Id == Guid.Empty)
                {
                    PluginContext.Log.Info("Order with null guid was denied");
                    return;
                }
                var productItems = order.Items.OfType<IOrderProductItem>().ToList();
                var modifierItems = order.Items.OfType<IOrderModifierItem>().ToList();
                var compoundItems = order.Items.OfType<IOrderCompoundItem>().ToList();
                foreach (var keyItem in productItems)
                {
                    if (!printedDeliveryProduct.Contains(keyItem.Id) && keyItem.AssignedModifiers.Where(m=>m.Product.Id==takeAwayGuid).Any())
                    {
                        PluginContext.Log.Info("IOrderProductItem processing");
                        PrintHelper.ReadyForPrint(keyItem);
                        printedDeliveryProduct.Add(keyItem.Id);
                    }
                }
                foreach (var compoundItem in compoundItems)
                {
                    if (!printedDeliveryProduct.Contains(compoundItem.Id) && compoundItem.CommonModifiers.Where(m => m.Product.Id == takeAwayGuid).Any())
                    {
                        PluginContext.Log.Info("IOrderCompoundItem processing");
                        PrintHelper.ReadyForPrint(compoundItem);
                        printedDeliveryProduct.Add(compoundItem.Id);                     
                    }
                }               
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }


        /// <summary>
        /// For delivery orders only, each compound item, product item, nested modifier of a product
        /// item and top-level modifier item is printed once its ProcessingStatus is Ready and its
        /// Id is not yet recorded. Any exception is logged and ends processing of this event.
        /// </summary>
        private void HandlerKitchenOrderChanged(EntityChangedEventArgs<IKitchenOrder> args)
        {
            try
            {
                var kitchenOrder = args.Entity;
                if (kitchenOrder.Id == Guid.Empty)
                {
                    PluginContext.Log.Info("Order with null guid was denied");
                    return;
                }
                // The kitchen order carries only the base order's Id, so the full order is fetched
                // to test whether it is a delivery order.
                var order = PluginContext.Operations.GetOrderById(kitchenOrder.BaseOrderId);
                var compoundItems = kitchenOrder.Items.OfType<IKitchenOrderCompoundItem>().ToList();
                var productItems = kitchenOrder.Items.OfType<IKitchenOrderProductItem>().ToList();
                var modifierItems = kitchenOrder.Items.OfType<IKitchenOrderModifierItem>().ToList();
                if (order is IDeliveryOrder)
                {
                    foreach (var item in compoundItems)
                        {
                            if (item.ProcessingStatus == KitchenOrderItemProcessingStatus.Ready 
                            && !printedDeliveryProduct.Contains(item.Id))
                            {
                                PluginContext.Log.Info("IKitchenOrderCompoundItem processing");
                                PrintHelper.ReadyForPrint(item);
                                printedDeliveryProduct.Add(item.Id);                               
                            }
                        }
                    foreach (var keyItem in productItems)
                    {
                        if (keyItem.ProcessingStatus == KitchenOrderItemProcessingStatus.Ready
                        && !printedDeliveryProduct.Contains(keyItem.Id))
                        {
                            PluginContext.Log.Info("IKitchenOrderItemProduct processing");
                            // Unlike the other loops, the Id is recorded before printing, so if
                            // ReadyForPrint throws, this product is still treated as printed.
                            printedDeliveryProduct.Add(keyItem.Id);
                            PrintHelper.ReadyForPrint(keyItem);
                        }
                        // Modifiers are checked whether or not their product was printed, so a
                        // Ready modifier prints even while its product is still not Ready.
                        foreach (var mod in keyItem.Modifiers)
                        { 
                            if (mod.ProcessingStatus == KitchenOrderItemProcessingStatus.Ready 
                            && !printedDeliveryProduct.Contains(mod.Id))
                            {
                                    PluginContext.Log.Info("IKitchenOrderItemModifier processing");
                                    PrintHelper.ReadyForPrint(mod);
                                    printedDeliveryProduct.Add(mod.Id);
                            }
                         }
                    }
                    // If a top-level modifier has the same Id as a nested one handled above, the
                    // shared list lets only the first one print.
                    foreach (var modifier in modifierItems)
                    { 
                        if (modifier.ProcessingStatus == KitchenOrderItemProcessingStatus.Ready 
                        && !printedDeliveryProduct.Contains(modifier.Id))
                        {
                            PluginContext.Log.Info("IKitchenOrderItemModifier processing");
                            PrintHelper.ReadyForPrint(modifier);
                            printedDeliveryProduct.Add(modifier.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

        }
        /// <summary>
        /// Detaches the global handlers first, then empties the stack last-in-first-out. A
        /// RemotingException from one entry is ignored so the rest are still disposed, while any
        /// other exception ends the loop.
        /// </summary>
        public void Dispose()
        {
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException -= UnhandledTaskExceptionHandler;

            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (RemotingException) { }
            }
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // Only AggregateException payloads are logged; any other unhandled exception produces
            // no log entry here.
            var aggregateException = args.ExceptionObject as AggregateException;
            
            if (aggregateException != null)
            {
                // The predicate returns true for every inner exception, so Handle marks them all
                // handled and does not rethrow.
                aggregateException.Handle(AggregateExceptionHandler);
                return;
            }
        }

        private static void UnhandledTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            if (args.Exception != null)
            {
                args.Exception.Handle(AggregateExceptionHandler);

                // Marking the exception observed keeps the runtime from escalating it when the
                // faulted task is finalized.
                args.SetObserved();
                return;
            }
        }

        /// <summary>
        /// Logs each inner exception's Source and Message, without a stack trace, and always
        /// reports it as handled.
        /// </summary>
        private static bool AggregateExceptionHandler(Exception arg)
        {
            PluginContext.Log.Error(arg.Source);
            PluginContext.Log.Error(arg.Message);
            return true;
        }

    }


}
