/*
 * Turns kitchen and order items into ZPL labels and sends one label per unit of amount to a
 * printer chosen by role. Each ReadyForPrint overload takes a different item shape, asks
 * ProductLabel for the ZPL text, logs it and passes it to Printer.PrintLabel with a role key of
 * "Alc", "Product" or "Modifiers". PrintLabel looks those keys up in its Ips and Names tables.
 * Dishes cooked at a kitchen whose id is in the BeerCookingPlace list go to "Alc", other dishes to
 * "Product", and modifiers to "Modifiers". Every overload catches and logs any exception, so
 * callers never see a failure, but the remaining labels for that item are not printed.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using System;
    using System.Linq;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Kitchen;
    using global::Zebra.Sdk.Comm;
    using global::Zebra.Sdk.Printer;
    using global::Zebra.Sdk.Printer.Discovery;
    using Labels;
    using Properties;
    using System.Collections.Specialized;

    public static class PrintHelper
    {
        /// <summary>
        /// Read once when the class is first used; a modifier whose product id equals this value
        /// gets no label in every path that compares against it.
        /// </summary>
        private static readonly Guid _takeAwayGuid = Configuration.Default.TakeAwayGuid;
        /// <summary>
        /// Kitchen ids whose dishes go to the "Alc" printer; entries are compared as exact,
        /// case-sensitive strings with the kitchen id's ToString form, so they must be written in
        /// that form.
        /// </summary>
        private static readonly StringCollection _cookingPlace = Configuration.Default.BeerCookingPlace;

        // Подготовка к печати сложного блюда
        public static void ReadyForPrint(IKitchenOrderCompoundItem item)
        {
            try
            {
                // Only the primary component decides the "Alc" or "Product" route; the secondary
                // component below always goes to "Product".
                var product = item.PrimaryComponent.Product;
                // The collection is copied to an array so LINQ can search it; an empty collection
                // means no dish is routed to "Alc".
                var fingerPrints = new string[_cookingPlace.Count];
                _cookingPlace.CopyTo(fingerPrints, 0);


                // проверка типа блюда
                if (product.Type == ProductType.Dish)
                {
                    // Non-null only when the kitchen id's string equals one of the configured
                    // entries.
                    if (fingerPrints.FirstOrDefault(fp => fp == item.Kitchen.Id.ToString()) != null)
                    {
                        var productLabel = ProductLabel.GetProductLabel(item, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        // One label per unit: with Amount 3 the loop runs for i = 0, 1 and 2. If
                        // Amount holds a fraction such as 1.5, it runs for i = 0 and 1, so partial
                        // units round up. A zero or negative amount prints nothing.
                        for (var i = 0; i < item.PrimaryComponent.Amount; i++)
                        {
                            Printer.PrintLabel("Alc", productLabel);
                        }
                    }
                    else
                    {
                        var productLabel = ProductLabel.GetProductLabel(item, product);
                        PluginContext.Log.Info("Primary product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < item.PrimaryComponent.Amount; i++)
                        {
                            Printer.PrintLabel("Product", productLabel);
                        }
                    }
                }

                // With no secondary component, null?.Type is null and never equals Dish, so this
                // block is skipped.
                var secondProduct = item.SecondaryComponent?.Product;
                if (secondProduct?.Type == ProductType.Dish)
                {
                    var productLabel = ProductLabel.GetProductLabel(item, secondProduct);
                    PluginContext.Log.Info("Secondary product name: " + secondProduct.Name);
                    PluginContext.Log.Info("Printed product zpl: " + productLabel);
                    // Counts the secondary component's own amount, not the primary's.
                    for (var i = 0; i < item.SecondaryComponent.Amount; i++)
                    {
                        Printer.PrintLabel("Product", productLabel);
                    }
                }

                // Общие модификаторы
                foreach (var modifier in item.CommonModifiers)
                {
                    // Only the take-away modifier is skipped; every other common modifier prints,
                    // whatever its product type.
                    if (modifier.Product.Id == _takeAwayGuid) continue;
                    var modifierLabel = ProductLabel.GetModifiersLabel(modifier, modifier.Product);
                    PluginContext.Log.Info("Modifier name: " + modifier.Product.Name);
                    PluginContext.Log.Info("Printed modifier zpl: " + modifierLabel);
                    // Each common modifier prints its own amount of labels.
                    for (var i = 0; i < modifier.Amount; i++)
                    {
                        Printer.PrintLabel("Modifiers", modifierLabel);
                    }
                }
            }
            catch (Exception e)
            {
                // Logging the whole exception keeps the stack trace; nothing is rethrown.
                PluginContext.Log.Error($"{e}");
            }
        }

        // Подготовка к печати блюда
        public static void ReadyForPrint(IKitchenOrderProductItem item)
        {
            try
            {
                // Unlike the compound overload, this one also handles a standalone item whose
                // product is a Modifier.
                var product = item.Product;
                var fingerPrints = new string[_cookingPlace.Count];
                _cookingPlace.CopyTo(fingerPrints, 0);
                // проверка типа блюда
                if (product.Type == ProductType.Dish)
                {

                    if (fingerPrints.FirstOrDefault(fp => fp == item.Kitchen.Id.ToString()) != null)
                    {
                        var productLabel = ProductLabel.GetProductLabel(item, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < item.Amount; i++)
                        {
                            Printer.PrintLabel("Alc", productLabel);
                        }
                    }
                    else
                    {
                        var productLabel = ProductLabel.GetProductLabel(item, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < item.Amount; i++)
                        {
                            Printer.PrintLabel("Product", productLabel);
                        }
                    }
                }
                else if (product.Type == ProductType.Modifier)
                {
                    var productLabel = ProductLabel.GetModifiersLabel(item, product);
                    PluginContext.Log.Info("Modifier name: " + product.Name);
                    PluginContext.Log.Info("Printed modifier zpl: " + productLabel);
                    for (var i = 0; i < item.Amount; i++)
                    {
                        Printer.PrintLabel("Modifiers", productLabel);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        // Подготовка к печати модификатора
        public static void ReadyForPrint(IKitchenOrderModifierItem item)
        {
            try
            {
                var modifier = item.Product;
                // Both conditions are needed: a product that is not a Modifier, or is the
                // take-away modifier, prints nothing.
                if (modifier.Type == ProductType.Modifier && modifier.Id != _takeAwayGuid)
                {
                    var modifierLabel = ProductLabel.GetModifiersLabel(item, modifier);
                    PluginContext.Log.Info("Modifier name: " + modifier.Name);
                    PluginContext.Log.Info("Printed modifier zpl: " + modifierLabel);
                    for (var i = 0; i < item.Amount; i++)
                    {
                        Printer.PrintLabel("Modifiers", modifierLabel);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        internal static void ReadyForPrint(IOrderProductItem orderProduct)
        {
            try
            {
                // Order items are routed like kitchen items, but assigned modifiers are printed
                // only in the "Product" branch. An "Alc" dish or a non-dish product gets no
                // modifier labels.
                var product = orderProduct.Product;
                var fingerPrints = new string[_cookingPlace.Count];
                _cookingPlace.CopyTo(fingerPrints, 0);

                // проверка типа блюда
                if (product.Type == ProductType.Dish)
                {
                    if (fingerPrints.FirstOrDefault(fp => fp == orderProduct.Kitchen.Id.ToString()) != null)
                    {
                        var productLabel = ProductLabel.GetProductLabel(orderProduct, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < orderProduct.Amount; i++)
                        {
                            Printer.PrintLabel("Alc", productLabel);
                        }
                    }
                    else
                    {
                        var productLabel = ProductLabel.GetProductLabel(orderProduct, product);
                        PluginContext.Log.Info("Primary product name:: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < orderProduct.Amount; i++)
                        {
                            Printer.PrintLabel("Product", productLabel);
                        }

                        // Each assigned modifier is labelled against the parent order item and
                        // printed modifier.Amount times. For example, a dish of 2 with a sauce of
                        // 1 gives two "Product" labels and one "Modifiers" label.
                        var modifiers = orderProduct.AssignedModifiers;
                        foreach (var modifier in modifiers)
                        {
                            var productMod = modifier.Product;
                            if (productMod.Type == ProductType.Modifier && productMod.Id != _takeAwayGuid)
                            {
                                var modifierLabel = ProductLabel.GetModifiersLabel(orderProduct, productMod);
                                PluginContext.Log.Info("Modifier name: " + productMod.Name);
                                PluginContext.Log.Info("Printed modifier zpl: " + modifierLabel);
                                for (var i = 0; i < modifier.Amount; i++)
                                {
                                    Printer.PrintLabel("Modifiers", modifierLabel);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        internal static void ReadyForPrint(IOrderCompoundItem orderCompoundProduct)
        {
            try
            {
                // Same routing as the kitchen compound overload, applied to an order compound
                // item.
                var product = orderCompoundProduct.PrimaryComponent.Product;
                var fingerPrints = new string[_cookingPlace.Count];
                _cookingPlace.CopyTo(fingerPrints, 0);

                // проверка типа блюда
                if (product.Type == ProductType.Dish)
                {
                    if (fingerPrints.FirstOrDefault(fp => fp == orderCompoundProduct.Kitchen.Id.ToString()) != null)
                    {
                        var productLabel = ProductLabel.GetProductLabel(orderCompoundProduct, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < orderCompoundProduct.Amount; i++)
                        {
                            Printer.PrintLabel("Alc", productLabel);
                        }
                    }
                    else
                    {
                        var productLabel = ProductLabel.GetProductLabel(orderCompoundProduct, product);
                        PluginContext.Log.Info("Product name: " + product.Name);
                        PluginContext.Log.Info("Printed product zpl: " + productLabel);
                        for (var i = 0; i < orderCompoundProduct.Amount; i++)
                        {
                            Printer.PrintLabel("Product", productLabel);
                        }
                    }
                }

                // The secondary dish here is printed orderCompoundProduct.Amount times, the whole
                // item's amount, rather than its own component amount.
                var secondProduct = orderCompoundProduct.SecondaryComponent?.Product;
                if (secondProduct?.Type == ProductType.Dish)
                {
                    var productLabel = ProductLabel.GetProductLabel(orderCompoundProduct, secondProduct);
                    PluginContext.Log.Info("Secondary product name: " + secondProduct.Name);
                    PluginContext.Log.Info("Printed product zpl: " + productLabel);
                    for (var i = 0; i < orderCompoundProduct.Amount; i++)
                    {
                        Printer.PrintLabel("Product", productLabel);
                    }
                }

                // Общие модификаторы
                foreach (var modifier in orderCompoundProduct.CommonModifiers)
                {
                    // The positive test gives the same result as the continue in the kitchen
                    // compound overload: the take-away modifier is skipped.
                    if (modifier.Product.Id != _takeAwayGuid)
                    {
                        var modifierLabel = ProductLabel.GetModifiersLabel(orderCompoundProduct, modifier.Product);
                        PluginContext.Log.Info("Modifier name: " + modifier.Product.Name);
                        PluginContext.Log.Info("Printed modifier zpl: " + modifierLabel);
                        for (var i = 0; i < modifier.Amount; i++)
                        {
                            Printer.PrintLabel("Modifiers", modifierLabel);
                        }
                    }
                }


            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

    }
}
