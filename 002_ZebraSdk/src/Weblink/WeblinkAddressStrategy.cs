namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Which of the printer's two weblink locations <see cref="WeblinkConfigurator"/> sets.
    /// </summary>
    public enum WeblinkAddressStrategy
    {
        /// <summary>
        /// The location that already holds the address, else the first empty one.
        /// </summary>
        USE_EITHER,

        /// <summary>
        /// Location 1, whatever it holds.
        /// </summary>
        LOCATION_1,

        /// <summary>
        /// Location 2, whatever it holds.
        /// </summary>
        LOCATION_2
    }
}
