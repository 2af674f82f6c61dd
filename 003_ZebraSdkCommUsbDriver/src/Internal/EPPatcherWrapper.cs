namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;

    /// <summary>
    /// Holds one patcher context for one printer. Dispose releases the context and the library
    /// handle.
    /// </summary>
    internal class EPPatcherWrapper : DriverSettings, IDisposable {

        /**************************************** EP PATCHER PROPERTIES ****************************************
         * 
         * Properties:
         * 
         * EP_PATCHER_DLL_LOCATION      - the name of the Communication Patcher Library DLL.
         * 
         * printerName                  - the name of the printer to initialize the Communication Patcher
         *                                Library context with.
         * 
         * patcherDllHandle             - the Communication Patcher Library handle.
         * 
         * patcherContext               - the Communication Patcher Library context.
         * 
         * isPatcherLibraryLoaded       - a flag indicating whether the Communication Patcher Library
         *                                was successfully loaded, inititalized and ready for use.
         * 
         * *******************************************************************************************************/
        private static String EP_PATCHER_DLL_LOCATION = "patcher.dll";
        private String printerName;
        private IntPtr patcherDllHandle;
        private IntPtr patcherContext;
        private bool isPatcherLibraryLoaded = false;
        private bool disposedValue = false;


        /**************************************** EP PATCHER METHOD DEFINITIONS ****************************************
         * 
         * Methods:
         * 
         * GetDriverVersion(ref String version)     - this method retrieves the driver version and stores it in a
         *                                            caller allocated buffer.
         * 
         * GetCurrentValueForSetting(SETTING setting, byte[] value, ref int bufferSize)      - this method
         *                                                                                     retrieves the
         *                                                                                     current values
         *                                                                                     for a specific
         *                                                                                     setting.
         * 
         * LoadPatcherLibrary()                     - this method loads and sets up the Communication Patcher Library
         *                                            for use.
         * 
         * InitializePatcherLibrary()               - this method initializes the Communication Patcher Library.
         * 
         * ReleasePatcherLibrary()                  - this method releases the Communication Patcher Library.
         * 
         * *******************************************************************************************************/
        internal EPPatcherWrapper(string printerName) {
            this.printerName = printerName;
            // The flag starts true so that each step below is combined into it, and
            // InitializePatcherLibrary sees the load result. A failed load makes Init return false
            // without calling into the library.
            isPatcherLibraryLoaded = true;
            isPatcherLibraryLoaded &= LoadPatcherLibrary();
            isPatcherLibraryLoaded &= InitializePatcherLibrary();
            if (!isPatcherLibraryLoaded) {
                // On failure, anything already acquired is released. Later calls then return -1 or
                // APIFAILURE instead of throwing.
                ReleasePatcherLibrary();
            }
        }

        internal int GetDriverVersion(ref String version) {
            int returnValue = -1;
            if (isPatcherLibraryLoaded) {
                returnValue = EpPatcher.GetDriverVersion(patcherContext, ref version);
            }
            return returnValue;
        }

        internal override EP_RET_CODE GetCurrentValueForSetting(SETTING setting, Byte[] value, ref int bufferSize) {
            EP_RET_CODE returnValue;
            if (isPatcherLibraryLoaded) {
                returnValue = (EP_RET_CODE) EpPatcher.GetCurrentValueForSetting(patcherContext, (int) setting, value, ref bufferSize);
            } else {
                // APIFAILURE here means the library was never ready, not that the driver failed.
                returnValue = EP_RET_CODE.APIFAILURE;
            }
            return returnValue;
        }

        internal bool LoadPatcherLibrary() {
            bool returnValue = false;

            // A zero handle means the library could not be loaded. The flag then stays false and
            // no entry point is called.
            patcherDllHandle = NativeMethods.LoadLibrary(EP_PATCHER_DLL_LOCATION);

            if (patcherDllHandle != IntPtr.Zero) {
                returnValue = true;
            }

            return returnValue;
        }

        internal bool InitializePatcherLibrary() {
            bool returnValue = false;
            // Needs a non-empty name, and Init returns zero on failure.
            if (isPatcherLibraryLoaded && !String.IsNullOrEmpty(printerName)) {
                patcherContext = EpPatcher.Init(printerName);

                if (patcherContext != IntPtr.Zero) {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        internal void ReleasePatcherLibrary() {
            // The context is cleaned up before the library is freed, because Cleanup lives in that
            // library.
            if (patcherContext != IntPtr.Zero) {
                EpPatcher.Cleanup(patcherContext);
            }

            if (patcherDllHandle != IntPtr.Zero) {
                NativeMethods.FreeLibrary(patcherDllHandle);
            }
            // Resetting the fields makes a repeated call do nothing.
            patcherContext = IntPtr.Zero;
            patcherDllHandle = IntPtr.Zero;
            isPatcherLibraryLoaded = false;
            printerName = String.Empty;
        }

        protected void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    // The finalizer passes false, so the context and library are released only
                    // through Dispose.
                    ReleasePatcherLibrary();
                }
                disposedValue = true;
            }
        }


        ~EPPatcherWrapper() {
            Dispose(false);
        }

        public override void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
