namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// The control language a printer is set to.
    /// </summary>
    /// <remarks>
    /// No line names a language yet; the values come with the printer factory that reads the
    /// language from the printer.
    /// </remarks>
    public enum PrinterLanguage
    {
    }
}
