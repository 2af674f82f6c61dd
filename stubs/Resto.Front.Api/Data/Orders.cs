// Stand-in for the POS host's plug-in API (the host program can't be had here): orders and their
// items.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// An order.
    /// </summary>
    public interface IOrder
    {
        /// <summary>
        /// The order's id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The order's items: products, modifiers, compound items.
        /// </summary>
        IReadOnlyList<IOrderItem> Items { get; }
    }

    /// <summary>
    /// An order to deliver.
    /// </summary>
    public interface IDeliveryOrder : IOrder
    {
    }

    /// <summary>
    /// An item of an order.
    /// </summary>
    public interface IOrderItem
    {
        /// <summary>
        /// The item's id.
        /// </summary>
        Guid Id { get; }
    }

    /// <summary>
    /// An order item that a kitchen cooks.
    /// </summary>
    public interface IOrderCookingItem : IOrderItem
    {
        /// <summary>
        /// How many.
        /// </summary>
        decimal Amount { get; }

        /// <summary>
        /// The kitchen that cooks it.
        /// </summary>
        IRestaurantSection Kitchen { get; }

        /// <summary>
        /// When cooking finished, if it has.
        /// </summary>
        DateTime? CookingFinishTime { get; }
    }

    /// <summary>
    /// A product item of an order.
    /// </summary>
    public interface IOrderProductItem : IOrderCookingItem
    {
        /// <summary>
        /// The product.
        /// </summary>
        IProduct Product { get; }

        /// <summary>
        /// The modifiers put on it.
        /// </summary>
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    /// <summary>
    /// A modifier item of an order.
    /// </summary>
    public interface IOrderModifierItem : IOrderItem
    {
        /// <summary>
        /// The modifier's product.
        /// </summary>
        IProduct Product { get; }

        /// <summary>
        /// How many.
        /// </summary>
        decimal Amount { get; }
    }

    /// <summary>
    /// A compound item of an order: a primary and an optional secondary component.
    /// </summary>
    public interface IOrderCompoundItem : IOrderCookingItem
    {
        /// <summary>
        /// The primary component.
        /// </summary>
        IOrderCompoundItemComponent PrimaryComponent { get; }

        /// <summary>
        /// The secondary component, or null.
        /// </summary>
        IOrderCompoundItemComponent SecondaryComponent { get; }

        /// <summary>
        /// The modifiers put on both components.
        /// </summary>
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    /// <summary>
    /// A component of a compound order item.
    /// </summary>
    public interface IOrderCompoundItemComponent
    {
        /// <summary>
        /// The component's product.
        /// </summary>
        IProduct Product { get; }
    }
}
