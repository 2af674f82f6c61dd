namespace Zebra.Sdk.Comm.Usb.Driver.Internal
{
    using System;
    using System.Text;

    /*
     * This class wraps in DLL code used to communicate with EuroPlus driver.
     */
    internal class ZebraEuroPlusDriverWrapper : ZebraPrinter
    {
        /// <summary>
        /// Indicates the printer name assigned by the application.
        /// </summary>
        private String printerName;

        /// <summary>
        /// Indicates if the NLM session is currently open.
        /// </summary>
        private Boolean isOpen = false;

        /// <summary>
        /// Protect against multi-threaded issues with normal english messages sudeniously translated into Non-English letters.
        /// </summary>
        private Object nlmLock = new Object();

        /// <summary>
        /// The buffer to receive return NLM status code.
        /// </summary>
        private const int RETURN_ERROR_CODE_MAX_SIZE = 128;

        /// <summary>
        /// NLM command to open a bidirectional communication channel.
        /// </summary>
        private const String OPEN_BIDI_CHANNEL_CMD = "NLMOpenDoc";

        /// <summary>
        /// NLM command to send ZPL/STPL/CPCL or other PDLs including NLM commands to the printer.
        /// </summary>
        private const String WRITE_BIDI_CHANNEL_CMD = "NLMPassThrough";

        /// <summary>
        /// NLM command to read the results transmitted from the printer.
        /// </summary>
        private const String READ_BIDI_CHANNEL_CMD = "NLMReadData";

        /// <summary>
        /// NLM command to close a bidirectional communication channel.
        /// </summary>
        private const String CLOSE_BIDI_CHANNEL_CMD = "NLMCloseDoc";

        /// <summary>
        /// NLM command to send file to the printer.
        /// </summary>
        private const String SEND_FILE_CHANNEL_CMD = "NLMPassFileThrough";

        /// <summary>
        /// The prefix to an EP hihg level error messages.
        /// </summary>
        private const string EP_ERROR_MESSAGE_PREFIX = "NLMFailed";

        /// <summary>
        /// Opaque handle representing the printer.
        /// </summary>
        private IntPtr openPrinterHandle = IntPtr.Zero;

        /// <summary>
        /// Provides the way for initialization of the instance of the ZebraEuroPlusDriverWrapper class.
        /// </summary>
        internal ZebraEuroPlusDriverWrapper(String printerName)
        {
            // Only the name is stored; Open obtains the handle. Every NLM command is sent as the
            // value name of GetPrinterData, and the driver answers in the output buffer.
            this.printerName = printerName;
        }

        /// <summary>
        /// Indicates if the returned message does start with specific prefix of the error message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>true if the message starts with  specific Ep error code prefix, else otherwise.</returns>
        internal static bool IsEpErrorCode(String message)
        {
            // Compares at most the prefix length, case-sensitively in the current culture. A
            // shorter message compares only its own length, so "NLM" or "" count as errors.
            int prefixLengthInCharacters = EP_ERROR_MESSAGE_PREFIX.Length;
            int size = message.Length < prefixLengthInCharacters ? message.Length : prefixLengthInCharacters;

            return String.Compare(message, 0, EP_ERROR_MESSAGE_PREFIX, 0, size) == 0;
        }



        /// <summary>
        /// Indicates if the connection has already been established.
        /// </summary>
        /// <returns> True, if a session has already been established. False otherwise.</returns>
        internal Boolean IsConnectionOpen()
        {
            // The bidirectional channel is opened lazily on first use after Open. Success is
            // cached in isOpen, and a failed NLMOpenDoc is tried again on the next call.
            lock (nlmLock)
            {
                if (!isOpen && openPrinterHandle != IntPtr.Zero)
                {
                    byte[] buffer = new byte[RETURN_ERROR_CODE_MAX_SIZE];

                    uint type;
                    uint stringSize;
                    uint result = NativeMethods.GetPrinterData(openPrinterHandle, OPEN_BIDI_CHANNEL_CMD, out type, buffer, buffer.Length, out stringSize);

                    if (result == 0 && !IsEpErrorCode(Encoding.UTF8.GetString(buffer, 0, (int)stringSize)))
                    {
                        isOpen = true;
                    }

                }
            }
            return isOpen;
        }

        /// <summary>
        /// Support Function for Read
        /// </summary>
        internal override int ReadDataFromPrinter(ref byte[] data, int bytesToRead)
        {
            uint returnValue = 0;
            if (IsConnectionOpen())
            {
                lock (nlmLock)
                {
                    uint type;
                    // bytesToRead must not exceed data.Length. The out value is the byte count the
                    // driver wrote.
                    uint result = NativeMethods.GetPrinterData(openPrinterHandle, READ_BIDI_CHANNEL_CMD, out type, data, bytesToRead, out returnValue);

                    // if something wrong happened, return 0. It may be a EuroPlus error. We need to check the buffer.
                    if (result != 0 || IsEpErrorCode(Encoding.UTF8.GetString(data, 0, (int)returnValue)))
                    {
                        returnValue = 0;
                    }
                }
            }
            return (int)returnValue;
        }

        /// <summary>
        /// Support Function for Write
        /// </summary>
        internal override int WriteDataToPrinter(byte[] data, int bytesToWrite)
        {
            uint returnValue = 0;
            if (IsConnectionOpen())
            {
                // The value name is the command text followed by the caller's bytes.
                byte[] mergedData = MergeCallerDataWithNlmCommand(data, bytesToWrite, WRITE_BIDI_CHANNEL_CMD);
                if (mergedData != null)
                {
                    lock (nlmLock)
                    {
                        byte[] errRetCode = new byte[RETURN_ERROR_CODE_MAX_SIZE];

                        uint type;
                        // The driver's answer goes to errRetCode, so the caller's array is left
                        // as it was; on success the count is the bytes written.
                        uint result = NativeMethods.GetPrinterData(openPrinterHandle, Encoding.UTF8.GetString(mergedData), out type, errRetCode, errRetCode.Length, out returnValue);
                        
                        // if something wrong happened, return 0. It may be a EuroPlus error. We need to check the buffer.
                        if (result != 0 || IsEpErrorCode(Encoding.UTF8.GetString(errRetCode, 0, (int)returnValue)))
                        {
                            returnValue = 0;
                        }
                        else
                        {
                            returnValue = (uint)bytesToWrite;
                        }
                    }
                }
                mergedData = null;
            }
            return (int)returnValue;
        }

        /// <summary>
        /// Support Function for SendFile
        /// </summary>
        internal override bool SendFileToPrinter(string fileName)
        {
            bool returnValue = false;
            if(IsConnectionOpen()) {
                if(!string.IsNullOrEmpty(fileName)) {

                    // The value name is SEND_FILE_CHANNEL_CMD followed by the file name.
                    byte[] command = MergeCallerDataWithNlmCommand(Encoding.UTF8.GetBytes(fileName),
                                                                   Encoding.UTF8.GetByteCount(fileName), 
                                                                   SEND_FILE_CHANNEL_CMD);
                    if (command != null) {
                        lock (nlmLock) {
                                byte[] errRetCode = new byte[RETURN_ERROR_CODE_MAX_SIZE];

                                uint type;
                                uint stringSize;
                                uint result = NativeMethods.GetPrinterData(openPrinterHandle, Encoding.UTF8.GetString(command), out type, errRetCode, errRetCode.Length, out stringSize);
                                if (result == 0 && !IsEpErrorCode(Encoding.UTF8.GetString(errRetCode, 0, (int)stringSize))) {
                                    returnValue = true;
                                }
                        }
                    } 
                    command = null;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Support Function for Open
        /// </summary>
        internal override bool Open()
        {
            // Only the handle is obtained here; IsConnectionOpen opens the channel later.
            IntPtr printerHandle = IntPtr.Zero;

            NativeMethods.PRINTER_DEFAULTS printerDefaults = new NativeMethods.PRINTER_DEFAULTS
            {
                DesiredAccess = 0xF000C
            };

            lock (nlmLock)
            {
                bool returnValue = NativeMethods.OpenPrinter(printerName, out printerHandle, ref printerDefaults);

                if (returnValue)
                {
                    openPrinterHandle = printerHandle;
                }

                return returnValue;
            }

        }

        /// <summary>
        /// Support Function for Close
        /// </summary>
        internal override void Close()
        {
            lock (nlmLock)
            {

                // NLMCloseDoc is sent only when the channel was opened. The handle is closed
                // either way and reset, so a second Close does nothing.
                if (openPrinterHandle != IntPtr.Zero)
                {
                    byte[] buffer = new byte[RETURN_ERROR_CODE_MAX_SIZE];

                    if (isOpen)
                    {
                        uint type;
                        uint stringSize;                       
                        NativeMethods.GetPrinterData(openPrinterHandle, CLOSE_BIDI_CHANNEL_CMD, out type, buffer, buffer.Length, out stringSize);
                    }

                    isOpen = false;

                    NativeMethods.ClosePrinter(openPrinterHandle);
                    openPrinterHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Extreme non-generic method to determine what kind of printer we are talking to.
        /// </summary>
        internal override string GetPrinterLanguageType() {
            // Returns "N/A" when the patcher is unavailable, the call fails, the reply does not
            // fit, or the code is not one listed below.
            string printerLanguageName = "N/A";

            using (var epPatcher = new EPPatcherWrapper(printerName)) {
                int bufferSize = 32;
                int actualBufferSize = bufferSize;
                Byte[] printerType = new Byte[bufferSize];
                DriverSettings.EP_RET_CODE retCode = epPatcher.GetCurrentValueForSetting(DriverSettings.SETTING.PATCH_PRINTER_TYPE, printerType, ref actualBufferSize);
                // A reported size of 32 or more means the reply filled the buffer, so it is not
                // used.
                if (retCode == DriverSettings.EP_RET_CODE.OK && actualBufferSize < bufferSize) {
                    // The code arrives as decimal text padded with NUL bytes.
                    string tmpString = Encoding.UTF8.GetString(printerType).TrimEnd('\0');
                    switch (tmpString) {
                        case "201":
                            printerLanguageName = "ZPL";
                            break;
                        case "203":
                            printerLanguageName = "EPL";
                            break;
                        case "231":
                            printerLanguageName = "CPCL";
                            break;
                    }
                }
            }
            return printerLanguageName;
        }


        /// <summary>
        /// Support Function for Write and SendFile
        /// </summary>
        private byte[] MergeCallerDataWithNlmCommand(byte[] data, int size, String command)
        {
            // command.Length works as a byte count only because the command strings are ASCII.
            // Example: "NLMPassThrough" (14) plus 5 data bytes gives 19. A size larger than data
            // makes Array.Copy throw.
            int commandLength = command.Length;
            int totalAmountToMerge = size + commandLength;

            byte[] mergedResults = new byte[totalAmountToMerge];

            byte[] commandBytes = Encoding.UTF8.GetBytes(command);

            Array.Copy(commandBytes, mergedResults, commandLength);
            Array.Copy(data, 0, mergedResults, commandLength, size);

            return mergedResults;
        }
    }
}
