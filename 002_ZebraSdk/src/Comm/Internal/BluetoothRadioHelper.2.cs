/*
 * Reports the state of the machine's Bluetooth radio through two routes: the Windows Runtime radio
 * and device-enumeration APIs, and Win32 Bluetooth functions imported from irprops.cpl.
 * GetRadioInfo and IsEnabled first ask for radio access and return null or false when access isn't
 * allowed. GetRadioInfo lists all radios with FindAllRadios and keeps the first one whose device
 * id contains "bluetooth". IsConnectable uses the native path: it finds the first radio, reads its
 * info, queries whether it is connectable, and then releases any handle it obtained. No state is
 * kept between calls.
 */
namespace Zebra.Sdk.Comm.Internal
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using Windows.Devices.Enumeration;
    using Windows.Devices.Radios;

    internal class BluetoothRadioHelper
    {
        /// <summary>
        /// Length of the inline name buffer in BLUETOOTH_RADIO_INFO, counted in UTF-16 characters
        /// because the struct marshals as Unicode. The native layout depends on this value
        /// matching.
        /// </summary>
        private const int BLUETOOTH_MAX_NAME_SIZE = 248;

        /// <summary>
        /// Only the size field is declared. dwSize must be set to the marshaled size of this struct
        /// before the find call, as IsConnectable does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_FIND_RADIO_PARAM
        {
            internal uint dwSize;
        }

        /// <summary>
        /// Field order and types mirror the native radio info layout. Reordering or resizing any
        /// field would shift every field after it.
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

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindRadioClose(IntPtr radioFindHande);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAM findRadioParam, out IntPtr radioHandle);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern uint BluetoothGetRadioInfo(IntPtr radioPtr, ref BLUETOOTH_RADIO_INFO radioInfo);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern bool BluetoothIsConnectable(IntPtr radioPtr);

        [DllImport("irprops.cpl", SetLastError = true)]
        private static extern bool BluetoothIsDiscoverable(IntPtr radioPtr);

        public static async Task<DeviceInformation> GetRadioInfo()
        {
            DeviceInformation btDevInfo = null;
            var accessStatus = await Radio.RequestAccessAsync();

            // Any status other than Allowed leaves the result null and skips enumeration.
            if (accessStatus == RadioAccessStatus.Allowed)
            {
                // FindAllRadios blocks this thread until enumeration finishes.
                DeviceInformationCollection radioDevInfoCol = FindAllRadios();
                if (radioDevInfoCol != null && radioDevInfoCol.Count > 0)
                {
                    btDevInfo = BluetoothRadioHelper.GetBtRadioDeviceInfo(
                        radioDevInfoCol);
                }

                radioDevInfoCol = null;
            }

            return btDevInfo;
        }

        public async static Task<bool> IsEnabled()
        {
            bool bluetooth = false;
            var accessStatus = await Radio.RequestAccessAsync();
            if (accessStatus == RadioAccessStatus.Allowed)
            {
                var radios = await Radio.GetRadiosAsync();
                // Only the first Bluetooth radio is checked. If it is Off, a second radio that is
                // On is ignored.
                var bluetoothRadio = radios.FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
                bluetooth = bluetoothRadio != null && bluetoothRadio.State == RadioState.On;
            }
            return bluetooth;
        }

        /// <summary>
        /// Is the first bluetooth radio connectable
        /// </summary>
        /// <returns>true if the radio is connectable, otherwise false.  Also true if the connectable state can't be determined</returns>
        public static bool IsConnectable()
        {
            bool connectable = false;
            IntPtr radioHandle = IntPtr.Zero;
            IntPtr radioFind = IntPtr.Zero;
            try
            {
                BLUETOOTH_FIND_RADIO_PARAM bFRParam = new BLUETOOTH_FIND_RADIO_PARAM();
                // The native call expects dwSize to hold the marshaled struct size before it runs.
                bFRParam.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAM));
                radioFind = BluetoothFindFirstRadio(ref bFRParam, out radioHandle);
                // A zero handle means no radio was found, so connectable stays false.
                if (radioHandle != IntPtr.Zero)
                {
                    BLUETOOTH_RADIO_INFO bRInfo = new BLUETOOTH_RADIO_INFO();
                    bRInfo.dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_RADIO_INFO));
                    uint result = BluetoothGetRadioInfo(radioHandle, ref bRInfo);
                    // A nonzero result is an error code, and connectable then stays false.
                    if (result == 0)
                    {
                        connectable = BluetoothIsConnectable(radioHandle);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
                // An exception here, such as the DLL or entry point failing to load, makes the
                // result true, as the returns documentation states.
                connectable = true;
            }
            finally
            {
                // Errors during cleanup are swallowed so they cannot replace the result. The radio
                // handle is closed before the find handle.
                try
                {
                    if (radioHandle != IntPtr.Zero)
                    {
                        CloseHandle(radioHandle);
                    }

                    if (radioFind != IntPtr.Zero)
                    {
                        BluetoothFindRadioClose(radioFind);
                    }
                }
                catch { }
            }
            return connectable;
        }

        /// <summary>
        /// Get the first bluetooth DeviceInformation object from the specified DeviceInformationCollection.
        /// </summary>
        /// <param name="radioDevInfoCol">radio devices to search</param>
        /// <returns>first DeviceInformation object whose id names bluetooth, or null</returns>
        private static DeviceInformation GetBtRadioDeviceInfo(DeviceInformationCollection radioDevInfoCol)
        {
            DeviceInformation btRadioDevInfo = null;

            foreach (DeviceInformation devInfo in radioDevInfoCol)
            {
                // The match is a case-insensitive substring test on the device id, and the first
                // matching entry wins.
                if (devInfo.Id.ToLower().Contains("bluetooth"))
                {
                    btRadioDevInfo = devInfo;
                    break;
                }
            }
            return btRadioDevInfo;
        }

        /// <summary>
        /// Uses the Universal Radio API to find all the radio device objects in the system.
        /// </summary>
        /// <returns>the radio device objects found</returns>
        private static DeviceInformationCollection FindAllRadios()
        {
            string deviceSelector = Radio.GetDeviceSelector();
            var taskOfDeviceInfo = DeviceInformation.FindAllAsync(deviceSelector);
            // Wait blocks until FindAllAsync completes, so GetResults is only read after
            // completion. A failed enumeration surfaces here as an AggregateException from Wait.
            taskOfDeviceInfo.AsTask().Wait();
            return taskOfDeviceInfo.GetResults();
        }
    }
}
