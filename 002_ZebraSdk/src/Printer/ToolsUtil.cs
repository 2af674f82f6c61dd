namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Utility operations of a printer.
    /// </summary>
    public interface ToolsUtil
    {
        /// <summary>
        /// Calibrates the printer's media sensors.
        /// </summary>
        /// <exception cref="Zebra.Sdk.Comm.ConnectionException">If the connection is not open or the write fails.</exception>
        void Calibrate();
    }
}
