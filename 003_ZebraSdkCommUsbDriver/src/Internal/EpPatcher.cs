/*
 * Declares the native entry points of patcher.dll. Init turns a printer name into a context handle
 * that every other call takes first, and Cleanup releases it.
 */
namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;
    using System.Runtime.InteropServices;

    internal class EpPatcher {

        /// <summary>
        /// The name is sent as ANSI; with best-fit mapping off, an unmappable character throws
        /// instead of being replaced.
        /// </summary>
        [DllImport("patcher.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        internal static extern IntPtr Init([MarshalAs(UnmanagedType.LPStr)]string printerName);

        [DllImport("patcher.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern int Cleanup(IntPtr data);

        [DllImport("patcher.dll", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false)]
        internal static extern int GetAvailableValuesForSetting(IntPtr data, int setting, [MarshalAs(UnmanagedType.LPStr)]string value, int bufferSize);

        /// <summary>
        /// bufferSize is passed by reference so the native call can change it;
        /// GetPrinterLanguageType accepts a result only below its 32-byte buffer.
        /// </summary>
        [DllImport("patcher.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern int GetCurrentValueForSetting(IntPtr data, int setting, Byte[] value, ref int bufferSize);

        [DllImport("patcher.dll", SetLastError = true, ExactSpelling = true, ThrowOnUnmappableChar = true, BestFitMapping = false, CharSet = CharSet.Ansi)]
        internal static extern int SetValueForSetting(IntPtr data, int setting, [MarshalAs(UnmanagedType.LPStr)]string value);

        [DllImport("patcher.dll", SetLastError = true, ExactSpelling = true)]
        internal static extern int GetDriverVersion(IntPtr data, ref string version);

    }
}
