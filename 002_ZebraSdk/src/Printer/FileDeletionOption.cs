namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Which of the printer's files <see cref="PrinterUtil.LoadProfile"/> deletes before it loads a profile.
    /// </summary>
    public enum FileDeletionOption
    {
        /// <summary>
        /// Deletes every file.
        /// </summary>
        DELETE_ALL,

        /// <summary>
        /// Deletes the clonable files: all but the printer's own certificates and key (the
        /// names <see cref="Certificate.ZebraCertificateInfo"/> gives), which belong to that one printer.
        /// </summary>
        DELETE_CLONABLE,

        /// <summary>
        /// Deletes no file.
        /// </summary>
        DELETE_NONE
    }
}
