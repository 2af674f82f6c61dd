namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The control language a printer is set to.
    /// </summary>
    public enum PrinterLanguage
    {
        /// <summary>
        /// Zebra Programming Language.
        /// </summary>
        ZPL,

        /// <summary>
        /// CPCL, the language of mobile printers.
        /// </summary>
        CPCL,

        /// <summary>
        /// Line print mode: text lines printed as received.
        /// </summary>
        LINE_PRINT,
    }
}
