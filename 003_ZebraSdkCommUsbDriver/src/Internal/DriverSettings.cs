namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;

    /// <summary>
    /// Base for readers of driver settings. Implementations hold native resources that Dispose
    /// releases.
    /// </summary>
    internal abstract class DriverSettings : IDisposable {
        /// <summary>
        /// The codes are numbered from 0 in this order and compared with the library's integer
        /// return. Inserting a member would shift every later code.
        /// </summary>
        internal enum EP_RET_CODE {
            OK = 0,                 //	No error
            UNKNOWN,                //	error unknown (not defined)
            GETDM,                  //	error during GetDM
            INVALIDDM,              //	invalid devmode
            OUTOFMEMORY,            //	Out of memory
            APIFAILURE,              //	any win32 ep function failed (register, load, read, write)
            BUFFERTOOSMALL,         //  escape buffer is too small
            WRONGDATA,              //  internal escape data wrong
            NULLPOINTER,            //  null pointer sent by application
            DRIVERERROR,            //  error otherwise not defined returned by EP driver
            UNSUPPORTEDVALUE        //  the printer does not support the requested setting (not image option, and not orientation)
        }

        /// <summary>
        /// The values are passed as integer setting ids, so they must stay fixed. The gaps in the
        /// numbering are ids not listed here.
        /// </summary>
        internal enum SETTING {
            PATCH_LABEL_HEIGHT = 1,
            PATCH_LABEL_WIDTH = 2,
            PATCH_MEDIA_TYPE = 3,
            PATCH_SPEED = 4,
            PATCH_PRINT_MODE = 5,
            PATCH_ORIENTATION = 6,
            PATCH_MEDIA_HANDLING = 7,
            PATCH_DARKNESS = 8,

            PATCH_TEAR_OFF = 11,
            PATCH_BACKFEED = 12,
            PATCH_TOF_BACKUP = 13,
            PATCH_MEDIA_ACTION = 15,
            PATCH_MIRROR_IMAGE = 16,
            PATCH_LABEL_SHIFT = 17,
            PATCH_PRINTER_TYPE = 24,
            PATCH_DPI = 25,
            PATCH_SPEEDUNIT = 26,
            PATCH_GAP_LEN = 27,
            PATCH_GAP_OFFSET = 28
        }
        /// <summary>
        /// bufferSize is in and out: it gives the capacity of value and receives the size the
        /// library reports.
        /// </summary>
        internal abstract EP_RET_CODE GetCurrentValueForSetting(SETTING setting, byte[] value, ref int bufferSize);
        public abstract void Dispose();
            
    }
    
}
