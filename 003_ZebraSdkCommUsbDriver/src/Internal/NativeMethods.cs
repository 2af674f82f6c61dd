/*
 * Declares the Windows spooler and kernel32 calls the driver connection makes, with the structures
 * they marshal. OpenPrinter yields a handle that GetPrinter and GetPrinterData read through and
 * ClosePrinter releases. GetPrinter at level 2 fills a caller-supplied buffer that begins with a
 * PRINTER_INFO_2, whose string fields point to text placed later in the same buffer. LoadLibrary
 * raises a module's reference count, and FreeLibrary lowers it again.
 */
namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Windows print spooler (winspool.drv) and library loading (kernel32.dll) calls used by the
    /// driver connection, with the structures they take.
    /// </summary>
    internal static class NativeMethods {

        /// <summary>
        /// Access and defaults asked for when a printer is opened.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct PRINTER_DEFAULTS {
            /// <summary>
            /// These are IntPtr so that IntPtr.Zero can be passed, which leaves the printer's own
            /// datatype and DEVMODE in use.
            /// </summary>
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            /// <summary>
            /// A Win32 access mask; the opened handle allows only what it grants.
            /// </summary>
            public int DesiredAccess;
        }

        /// <summary>
        /// Level 2 printer information, as GetPrinter writes it at the start of its buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct PRINTER_INFO_2 {
            /// <summary>
            /// The strings stay IntPtr because they point into GetPrinter's buffer; read them with
            /// Marshal.PtrToStringUni while that buffer is still allocated.
            /// </summary>
            public IntPtr pServerName;
            public IntPtr pPrinterName;
            public IntPtr pShareName;
            public IntPtr pPortName;
            public IntPtr pDriverName;
            public IntPtr pComment;
            public IntPtr pLocation;
            public IntPtr pDevMode;
            public IntPtr pSepFile;
            public IntPtr pPrintProcessor;
            public IntPtr pDatatype;
            public IntPtr pParameters;
            public IntPtr pSecurityDescriptor;
            /// <summary>
            /// Field order and types must match the native layout exactly, because
            /// Marshal.PtrToStructure reads the fields by position.
            /// </summary>
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        /// <summary>
        /// The public part of a printer DEVMODE; dmSize and dmDriverExtra give where the driver's
        /// private data ends.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEVMODE {
            /// <summary>
            /// ByValTStr with SizeConst 32 under CharSet.Unicode lays out 32 inline UTF-16
            /// characters, which is 64 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            /// <summary>
            /// The driver's private data follows the public part, so a full copy needs dmSize +
            /// dmDriverExtra bytes; for example, 220 + 100 = 320.
            /// </summary>
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            /// <summary>
            /// In the native structure this position holds a union, and this layout takes its
            /// printer branch.
            /// </summary>
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmDisplayFlags;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }

        /// <summary>
        /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenPrinterW")]
        internal static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Calling with cbBuf 0 fails but sets pcbNeeded; allocate that many bytes, then call
        /// again.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetPrinterW")]
        internal static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, uint cbBuf, out uint pcbNeeded);

        /// <summary>
        /// Returns 0 on success, otherwise a Win32 error code.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetPrinterDataW")]
        internal static extern uint GetPrinterData(IntPtr hPrinter, string pValueName, out uint pType, byte[] pData, int nSize, out uint pcbNeeded);

        /// <summary>
        /// Returns IntPtr.Zero on failure; each successful load needs one FreeLibrary call.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LoadLibraryW")]
        internal static extern IntPtr LoadLibrary(string lpLibFileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FreeLibrary(IntPtr hLibModule);
    }
}
