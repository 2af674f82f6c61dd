// Stand-in for the POS host's plug-in API (the host program can't be had here): change events and
// the restaurant sections (kitchens) items are cooked in.
using System;

namespace Resto.Front.Api.Data.Common
{
    /// <summary>
    /// What happened to an entity.
    /// </summary>
    public enum EntityEventType
    {
        Created,
        Updated
    }

    /// <summary>
    /// An entity as it is after a change.
    /// </summary>
    public sealed class EntityChangedEventArgs<T>
    {
        /// <summary>
        /// Pairs the entity with what happened to it.
        /// </summary>
        public EntityChangedEventArgs(EntityEventType eventType, T entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        /// <summary>
        /// What happened.
        /// </summary>
        public EntityEventType EventType { get; }

        /// <summary>
        /// The entity after the change.
        /// </summary>
        public T Entity { get; }
    }

    /// <summary>
    /// A restaurant section, e.g. a kitchen.
    /// </summary>
    public interface IRestaurantSection
    {
        /// <summary>
        /// The section's id.
        /// </summary>
        Guid Id { get; }
    }
}
