// Stand-in for the POS host's plug-in API (the host program can't be had here): the products of
// the menu.
using System;

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>
    /// Kinds of product.
    /// </summary>
    public enum ProductType
    {
        Dish,
        Modifier
    }

    /// <summary>
    /// A product of the menu.
    /// </summary>
    public interface IProduct
    {
        /// <summary>
        /// The product's id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The product's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The product's name in the foreign language.
        /// </summary>
        string ForeignName { get; }

        /// <summary>
        /// The product's kind.
        /// </summary>
        ProductType Type { get; }

        /// <summary>
        /// How long the product keeps, if set.
        /// </summary>
        TimeSpan? ExpirationTime { get; }

        /// <summary>
        /// Calories.
        /// </summary>
        decimal FoodValueCaloricity { get; }

        /// <summary>
        /// Fat.
        /// </summary>
        decimal FoodValueFat { get; }

        /// <summary>
        /// Carbohydrate.
        /// </summary>
        decimal FoodValueCarbohydrate { get; }

        /// <summary>
        /// Protein.
        /// </summary>
        decimal FoodValueProtein { get; }
    }
}
