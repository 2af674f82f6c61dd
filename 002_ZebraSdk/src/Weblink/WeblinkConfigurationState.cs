namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// The steps of <see cref="WeblinkConfigurator.Configure"/>, in order.
    /// </summary>
    public enum WeblinkConfigurationState
    {
        /// <summary>
        /// Opening the connection to the printer.
        /// </summary>
        VERIFYING_CONNECTION,

        /// <summary>
        /// Reading the weblink locations and choosing the one to set.
        /// </summary>
        ATTEMPTING_CONFIGURATION,

        /// <summary>
        /// Setting the weblink address.
        /// </summary>
        PERFORMING_CONFIGURATION,

        /// <summary>
        /// Restarting the printer, which takes the address into use.
        /// </summary>
        RESTARTING_PRINTER,

        /// <summary>
        /// Waiting for the printer to come back online.
        /// </summary>
        RESTABLISHING_CONNECTION,

        /// <summary>
        /// Checking that the restarted printer holds the address.
        /// </summary>
        VALIDATING_WEBLINK_ADDRESS
    }
}
