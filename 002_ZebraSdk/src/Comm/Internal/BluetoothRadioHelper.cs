/*
 * Reports Bluetooth radio state in two ways. WinRT radio APIs find the Bluetooth radio's device
 * information and whether it is on, while Win32 calls into irprops.cpl ask the first local radio
 * whether it is connectable. The WinRT methods first request radio access and return null or false
 * when access is not allowed. The Win32 path fills size-prefixed structures, reads the radio info,
 * and releases both handles in a finally block.
 */
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Foundation;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Zebra.Sdk.Comm.Internal
{
    class BluetoothRadioHelper
    {
        /// <summary>
        /// Character count of the fixed name buffer in BLUETOOTH_RADIO_INFO. It must match the
        /// native layout so that marshalling fills the struct correctly.
        /// </summary>
        const int BLUETOOTH_MAX_NAME_SIZE = 248;

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);
        [DllImport("irprops.cpl", SetLastError = true)]
        static extern bool BluetoothFindRadioClose(IntPtr radioFindHande);
        [DllImport("irprops.cpl", SetLastError = true)]
        static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAM findRadioParam, out IntPtr radioHandle);
        [DllImport("irprops.cpl", SetLastError = true)]
        static extern uint BluetoothGetRadioInfo(IntPtr radioPtr, ref BLUETOOTH_RADIO_INFO radioInfo);
        [DllImport("irprops.cpl", SetLastError = true)]
        static extern bool BluetoothIsConnectable(IntPtr radioPtr);
        [DllImport("irprops.cpl", SetLastError = true)]
        static extern bool BluetoothIsDiscoverable(IntPtr radioPtr);

        /// <summary>
        /// Native find parameter. dwSize must hold the struct's marshalled size before the call.
        /// </summary>
        struct BLUETOOTH_FIND_RADIO_PARAM
        {
            internal uint dwSize;
        }
        /// <summary>
        /// The sequential Unicode layout mirrors the native radio info record. dwSize must be set
        /// to its marshalled size before BluetoothGetRadioInfo is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_RADIO_INFO
        {
            internal uint dwSize;
            internal UInt64 address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BLUETOOTH_MAX_NAME_SIZE)] 
            internal string szName;
            internal uint ulClassOfDevice;
            internal ushort lmpSubversion;
            internal ushort manufacturer;
        }

        /// <summary>
        /// Returns null when radio access is denied, when no radios are found, or when no radio has
        /// an Id containing "bluetooth" in any letter case.
        /// </summary>
        public static async Task<DeviceInformation> GetRadioInfo()
        {
            DeviceInformation devInfo = null;
            RadioAccessStatus accessStatus = await Radio.RequestAccessAsync();

            if (RadioAccessStatus.Allowed == accessStatus)
            {
                DeviceInformationCollection radioDevInfoCol = FindAllRadios();
                if (radioDevInfoCol != null && radioDevInfoCol.Count > 0)
                {
                    devInfo = GetBtRadioDeviceInfo(radioDevInfoCol);
                }
            }
            return devInfo;
        }

        private static DeviceInformation GetBtRadioDeviceInfo(DeviceInformationCollection radioDevInfoCol)
        {
            DeviceInformation devInfo = null;
            foreach (var curRadioDevInfo in radioDevInfoCol)
            {
                if (curRadioDevInfo.Id.ToLower().Contains("bluetooth"))
                {
                    devInfo = curRadioDevInfo;
                    break;
                }
            }
            return devInfo;
        }

        private static DeviceInformationCollection FindAllRadios()
        {
            string selector = Radio.GetDeviceSelector();
            IAsyncOperation<DeviceInformationCollection> radioDevInfoOp = DeviceInformation.FindAllAsync(selector);
            // Blocks until the enumeration completes so that GetResults can be read synchronously,
            // which also makes this step of GetRadioInfo synchronous.
            radioDevInfoOp.AsTask().Wait();
            return radioDevInfoOp.GetResults();
        }

        /**
         * <summary>Determines if Bluetooth is enabled</summary>
         * <returns>'true' if Bluetooth is enabled; false otherwise</returns>
         */
        public static async Task<bool> IsEnabled()
        {
            bool isEnabled = false;
            RadioAccessStatus accessStatus = await Radio.RequestAccessAsync();

            if (accessStatus == RadioAccessStatus.Allowed)
            {
                var radios = await Radio.GetRadiosAsync();
                // Only the first radio of Bluetooth kind is checked. If there is no such radio,
                // Bluetooth counts as disabled.
                Radio bluetooth = radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
                isEnabled = bluetooth != null && bluetooth.State == RadioState.On;
            }

            return isEnabled;
        }

        /**
         * <summary>Determines if Bluetooth is connectable (if discoverable always return true)</summary>
         * <returns>'true' if Bluetooth is connectable; false otherwise.</returns>
         */ 
        public static bool IsConnectable()
        {
            bool isConnectable = false;
            IntPtr radioPtr = IntPtr.Zero;
            IntPtr radioFindHandle = IntPtr.Zero;

            try
            {
                BLUETOOTH_FIND_RADIO_PARAM findRadioParam = new BLUETOOTH_FIND_RADIO_PARAM() 
                        { dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAM)) };
                // Only the first radio found is examined. If there is none, radioPtr stays zero
                // and the result stays false.
                radioFindHandle = BluetoothFindFirstRadio(ref findRadioParam, out radioPtr);
                if (radioPtr != IntPtr.Zero)
                {
                    BLUETOOTH_RADIO_INFO radioInfo = new BLUETOOTH_RADIO_INFO() 
                        { dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO)) };
                    uint rVal = BluetoothGetRadioInfo(radioPtr, ref radioInfo);
                    // Zero is the Win32 success code. On any other value the radio is reported as
                    // not connectable.
                    if (rVal == 0) // success
                    {
                        isConnectable = BluetoothIsConnectable(radioPtr);
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception from the native calls, such as the library failing to load, yields
                // true.
                isConnectable = true;
            }
            finally
            {
                // Closing is wrapped in its own try so that a failure while releasing handles
                // cannot replace the computed result.
                try
                {
                    // close handles
                    if (radioPtr != IntPtr.Zero)
                    {
                        CloseHandle(radioPtr);
                    }
                    if (radioFindHandle != IntPtr.Zero)
                    {
                        BluetoothFindRadioClose(radioFindHandle);
                    }
                }
                catch { }
            }

            return isConnectable;
        }
    }
}
