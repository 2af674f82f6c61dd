namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// How far <see cref="WeblinkConfigurator"/> has come.
    /// </summary>
    public enum ConfigurationStatus
    {
        /// <summary>
        /// The configuration is under way (or failed).
        /// </summary>
        CONFIGURING,

        /// <summary>
        /// The printer holds the weblink address after its restart.
        /// </summary>
        CONFIGURED
    }
}
