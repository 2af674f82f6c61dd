// Stand-in for the POS host's plug-in API (the host program can't be had here): kitchen orders,
// the kitchen's view of an order, with each item's cooking status.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Kitchen
{
    /// <summary>
    /// Cooking status of a kitchen item.
    /// </summary>
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Ready
    }

    /// <summary>
    /// The kitchen's view of an order.
    /// </summary>
    public interface IKitchenOrder
    {
        /// <summary>
        /// The kitchen order's id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The id of the order it was made from.
        /// </summary>
        Guid BaseOrderId { get; }

        /// <summary>
        /// The kitchen order's items.
        /// </summary>
        IReadOnlyList<IKitchenOrderItem> Items { get; }
    }

    /// <summary>
    /// An item of a kitchen order.
    /// </summary>
    public interface IKitchenOrderItem
    {
        /// <summary>
        /// The item's id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The item's cooking status.
        /// </summary>
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }

        /// <summary>
        /// When the kitchen finished it, if it has.
        /// </summary>
        DateTime? ProcessingCompleteTime { get; }
    }

    /// <summary>
    /// A kitchen item cooked in a kitchen.
    /// </summary>
    public interface IKitchenOrderCookingItem : IKitchenOrderItem
    {
        /// <summary>
        /// The kitchen that cooks it.
        /// </summary>
        IRestaurantSection Kitchen { get; }
    }

    /// <summary>
    /// A product item of a kitchen order.
    /// </summary>
    public interface IKitchenOrderProductItem : IKitchenOrderCookingItem
    {
        /// <summary>
        /// The product.
        /// </summary>
        IProduct Product { get; }

        /// <summary>
        /// How many.
        /// </summary>
        decimal Amount { get; }

        /// <summary>
        /// The modifiers put on it.
        /// </summary>
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    /// <summary>
    /// A modifier item of a kitchen order.
    /// </summary>
    public interface IKitchenOrderModifierItem : IKitchenOrderItem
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
    /// A compound item of a kitchen order.
    /// </summary>
    public interface IKitchenOrderCompoundItem : IKitchenOrderCookingItem
    {
        /// <summary>
        /// The primary component.
        /// </summary>
        IKitchenOrderCompoundItemComponent PrimaryComponent { get; }

        /// <summary>
        /// The secondary component, or null.
        /// </summary>
        IKitchenOrderCompoundItemComponent SecondaryComponent { get; }

        /// <summary>
        /// The modifiers put on both components.
        /// </summary>
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; }
    }

    /// <summary>
    /// A component of a compound kitchen item.
    /// </summary>
    public interface IKitchenOrderCompoundItemComponent
    {
        /// <summary>
        /// The component's product.
        /// </summary>
        IProduct Product { get; }

        /// <summary>
        /// How many.
        /// </summary>
        decimal Amount { get; }
    }
}
