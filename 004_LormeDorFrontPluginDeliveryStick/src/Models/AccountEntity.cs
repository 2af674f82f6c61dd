namespace LormeDor.Front.Plugin.DeliveryStick.Models
{
    using System;

    /// <summary>
    /// An entity of the server's entity list (JSON).
    /// </summary>
    public class AccountEntity
    {
        /// <summary>
        /// The entity's id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The entity's name.
        /// </summary>
        public string Name { get; set; }
    }
}
