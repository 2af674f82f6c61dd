// Example host for the DeliveryStick plug-in: the host's data (products, orders, kitchen orders)
// read from an input file, as the host API's entities.
using System.Text.Json;
using System.Text.Json.Serialization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;

namespace DeliveryStickHost
{
    /// <summary>
    /// A product of the menu.
    /// </summary>
    public sealed record Product(Guid Id, string Name, string ForeignName, ProductType Type, TimeSpan? ExpirationTime,
        decimal FoodValueCaloricity, decimal FoodValueFat, decimal FoodValueCarbohydrate, decimal FoodValueProtein) : IProduct;

    /// <summary>
    /// A kitchen.
    /// </summary>
    public sealed record Section(Guid Id) : IRestaurantSection;

    /// <summary>
    /// An order; see <see cref="DeliveryOrder"/> for one to deliver.
    /// </summary>
    public record Order(Guid Id, IReadOnlyList<IOrderItem> Items) : IOrder;

    /// <summary>
    /// An order to deliver.
    /// </summary>
    public sealed record DeliveryOrder(Guid Id, IReadOnlyList<IOrderItem> Items) : Order(Id, Items), IDeliveryOrder;

    /// <summary>
    /// A product item of an order.
    /// </summary>
    public sealed record OrderProduct(Guid Id, IProduct Product, decimal Amount, IRestaurantSection Kitchen, DateTime? CookingFinishTime,
        IReadOnlyList<IOrderModifierItem> AssignedModifiers) : IOrderProductItem;

    /// <summary>
    /// A modifier item of an order.
    /// </summary>
    public sealed record OrderModifier(Guid Id, IProduct Product, decimal Amount) : IOrderModifierItem;

    /// <summary>
    /// A compound item of an order.
    /// </summary>
    public sealed record OrderCompound(Guid Id, IOrderCompoundItemComponent PrimaryComponent, IOrderCompoundItemComponent SecondaryComponent,
        decimal Amount, IRestaurantSection Kitchen, DateTime? CookingFinishTime, IReadOnlyList<IOrderModifierItem> CommonModifiers) : IOrderCompoundItem;

    /// <summary>
    /// A component of a compound order item.
    /// </summary>
    public sealed record OrderComponent(IProduct Product) : IOrderCompoundItemComponent;

    /// <summary>
    /// A kitchen order: the kitchen's view of an order.
    /// </summary>
    public sealed record KitchenOrder(Guid Id, Guid BaseOrderId, IReadOnlyList<IKitchenOrderItem> Items) : IKitchenOrder;

    /// <summary>
    /// A product item of a kitchen order.
    /// </summary>
    public sealed record KitchenProduct(Guid Id, IProduct Product, decimal Amount, IRestaurantSection Kitchen, KitchenOrderItemProcessingStatus ProcessingStatus,
        DateTime? ProcessingCompleteTime, IReadOnlyList<IKitchenOrderModifierItem> Modifiers) : IKitchenOrderProductItem;

    /// <summary>
    /// A modifier item of a kitchen order.
    /// </summary>
    public sealed record KitchenModifier(Guid Id, IProduct Product, decimal Amount, KitchenOrderItemProcessingStatus ProcessingStatus,
        DateTime? ProcessingCompleteTime) : IKitchenOrderModifierItem;

    /// <summary>
    /// A compound item of a kitchen order.
    /// </summary>
    public sealed record KitchenCompound(Guid Id, IKitchenOrderCompoundItemComponent PrimaryComponent, IKitchenOrderCompoundItemComponent SecondaryComponent,
        IRestaurantSection Kitchen, KitchenOrderItemProcessingStatus ProcessingStatus, DateTime? ProcessingCompleteTime,
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers) : IKitchenOrderCompoundItem;

    /// <summary>
    /// A component of a compound kitchen item.
    /// </summary>
    public sealed record KitchenComponent(IProduct Product, decimal Amount) : IKitchenOrderCompoundItemComponent;

    /// <summary>
    /// The input file: the menu, the orders, and the updates
    /// the host publishes, by name. Items name their product by id; "kind" is "product" (the
    /// default), "modifier" or "compound" (its "product" is the primary component, "secondary"
    /// the optional other one, its "modifiers" the common modifiers).
    /// </summary>
    public sealed class HostData
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public List<Product> Products { get; set; } = new List<Product>();

        public List<OrderData> Orders { get; set; } = new List<OrderData>();

        public List<UpdateData> Updates { get; set; } = new List<UpdateData>();

        /// <summary>
        /// Reads the input file.
        /// </summary>
        public static HostData Load(string path)
        {
            return JsonSerializer.Deserialize<HostData>(File.ReadAllText(path), Options);
        }

        /// <summary>
        /// The orders, by id.
        /// </summary>
        public Dictionary<Guid, IOrder> OrdersById()
        {
            return Orders.ToDictionary(o => o.Id, o => (IOrder)(o.Delivery
                ? new DeliveryOrder(o.Id, o.Items.Select(ToOrderItem).ToList())
                : new Order(o.Id, o.Items.Select(ToOrderItem).ToList())));
        }

        /// <summary>
        /// The kitchen order of an update.
        /// </summary>
        public IKitchenOrder ToKitchenOrder(OrderData kitchenOrder)
        {
            return new KitchenOrder(kitchenOrder.Id, kitchenOrder.BaseOrder, kitchenOrder.Items.Select(ToKitchenItem).ToList());
        }

        private IProduct Find(Guid id)
        {
            return Products.Single(p => p.Id == id);
        }

        private IOrderItem ToOrderItem(ItemData i)
        {
            List<IOrderModifierItem> modifiers = i.Modifiers.Select(m => new OrderModifier(m.Id, Find(m.Product), m.Amount)).ToList<IOrderModifierItem>();
            return i.Kind switch
            {
                "modifier" => new OrderModifier(i.Id, Find(i.Product), i.Amount),
                "compound" => new OrderCompound(i.Id, new OrderComponent(Find(i.Product)), i.Secondary is Guid s ? new OrderComponent(Find(s)) : null,
                    i.Amount, new Section(i.Kitchen), i.Time, modifiers),
                _ => new OrderProduct(i.Id, Find(i.Product), i.Amount, new Section(i.Kitchen), i.Time, modifiers),
            };
        }

        private IKitchenOrderItem ToKitchenItem(ItemData i)
        {
            List<IKitchenOrderModifierItem> modifiers = i.Modifiers.Select(m => new KitchenModifier(m.Id, Find(m.Product), m.Amount, m.Status, m.Time)).ToList<IKitchenOrderModifierItem>();
            return i.Kind switch
            {
                "modifier" => new KitchenModifier(i.Id, Find(i.Product), i.Amount, i.Status, i.Time),
                "compound" => new KitchenCompound(i.Id, new KitchenComponent(Find(i.Product), i.Amount),
                    i.Secondary is Guid s ? new KitchenComponent(Find(s), i.SecondaryAmount) : null, new Section(i.Kitchen), i.Status, i.Time, modifiers),
                _ => new KitchenProduct(i.Id, Find(i.Product), i.Amount, new Section(i.Kitchen), i.Status, i.Time, modifiers),
            };
        }
    }

    /// <summary>
    /// An order ("delivery": one to deliver) or a kitchen order ("baseOrder": the order it was made from).
    /// </summary>
    public sealed class OrderData
    {
        public Guid Id { get; set; }

        public bool Delivery { get; set; }

        public Guid BaseOrder { get; set; }

        public List<ItemData> Items { get; set; } = new List<ItemData>();
    }

    /// <summary>
    /// An item of an order or kitchen order.
    /// </summary>
    public sealed class ItemData
    {
        public Guid Id { get; set; }

        public string Kind { get; set; } = "product";

        public Guid Product { get; set; }

        public decimal Amount { get; set; } = 1;

        public Guid Kitchen { get; set; }

        public KitchenOrderItemProcessingStatus Status { get; set; }

        public DateTime? Time { get; set; }

        public Guid? Secondary { get; set; }

        public decimal SecondaryAmount { get; set; } = 1;

        public List<ItemData> Modifiers { get; set; } = new List<ItemData>();
    }

    /// <summary>
    /// An update the host publishes: a kitchen order as it now is, or an order (by id) of the file.
    /// </summary>
    public sealed class UpdateData
    {
        public string Name { get; set; }

        public OrderData KitchenOrder { get; set; }

        public Guid? Order { get; set; }
    }
}
