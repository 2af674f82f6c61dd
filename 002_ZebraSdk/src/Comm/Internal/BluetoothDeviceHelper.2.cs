/*
 * Opens RFCOMM sockets to Bluetooth devices on Windows, given a MAC address. OpenConnection first
 * checks that a radio exists, then looks the device up with a bounded wait and requests access. It
 * then searches the device's uncached RFCOMM services for the requested channel GUID and connects
 * a ZebraBluetoothSocket to it. On failure the device is disposed; on success ownership passes to
 * the socket. Other helpers return a device's name or a MAC address taken from its host name.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking.Sockets;
using Windows.UI.Core;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// UI-agnostic helper class that manages the logic for opening a bluetooth socket for any UI that needs it.
    /// </summary>
    internal class BluetoothDeviceHelper
	{
		/// <summary>
		/// The unsigned HRESULT is cast to int when compared, because Exception.HResult is a signed
		/// int.
		/// </summary>
		internal static uint DEVICE_NOT_READY = 0x800710DF;
		private const int WAIT_FOR_SERVICES_TIMEOUT = 5000;
		private const int WAIT_FOR_DEVICE_TIMEOUT = 5000;

		/// <summary>
		/// Blocks for up to WAIT_FOR_DEVICE_TIMEOUT milliseconds and returns null if the lookup has
		/// not finished by then.
		/// </summary>
		public static BluetoothDevice GetBluetoothDevice(ulong btAddress)
		{
			IAsyncOperation<BluetoothDevice> asyncOp = BluetoothDevice.FromBluetoothAddressAsync(btAddress);
			if (asyncOp.AsTask().Wait(WAIT_FOR_DEVICE_TIMEOUT))
			{
				return asyncOp.GetResults();
			}
			return null;
		}

		public async static Task<ZebraBluetoothSocket> OpenConnection(string macAddress, Guid channelId, SocketProtectionLevel protectionLevel)
		{
			await CheckRadioStatus();

			BluetoothDevice device = null;
			ZebraBluetoothSocket socket = null;
			// Colons are removed and the rest is parsed as hex, so "AB:CD:EF:12:34:56" becomes
			// 0xABCDEF123456.
			ulong btAddress = new BluetoothHelper().ConvertMacAddressToUlong(macAddress);

			try
			{
				device = GetBluetoothDevice(btAddress);
				if (device == null)
				{
					throw new ConnectionException("Device not found.");
				}

				// Output device pairing information 
				DeviceInformationPairing pairing = device.DeviceInformation.Pairing;
				Debug.WriteLine(string.Format("Pairing info - CanPair:{0}, IsPaired:{1}, ProtectionLevel:{2}",
					pairing.CanPair, pairing.IsPaired, pairing.ProtectionLevel));

				//must be called to get proper service states below
				var accessStatus = await device.RequestAccessAsync();
                DeviceAccessStatus status = accessStatus;
				if (status == DeviceAccessStatus.Allowed)
				{
					RfcommDeviceService rfcommService = null;

					// The loop makes at most two passes. After a failed first pass, ++attempt
					// makes attempt 1, which is below 2, so it sleeps. The for-increment then
					// makes it 2, and the next ++attempt makes it 3, which ends the loop.
					for (int attempt = 0; ; attempt++)
					{
						var asyncOp = device.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);
						// A pass finds nothing if the wait times out or the result is null; the
						// loop still moves on to the retry check.
						if (asyncOp.AsTask().Wait(WAIT_FOR_SERVICES_TIMEOUT) && asyncOp.GetResults() != null)
						{
							foreach (RfcommDeviceService service in asyncOp.GetResults().Services)
							{
								// The first service whose UUID equals channelId is taken, and
								// later matches are ignored.
								if (service.ServiceId.Uuid.Equals(channelId))
								{
									rfcommService = service;
									break;
								}
							}
						}

						if (rfcommService != null || ++attempt >= 2)   // check twice if services are missing the first time
						{	
							break;
						}
						Sleeper.Sleep(100);
					}

					if (rfcommService != null)
					{
						socket = new ZebraBluetoothSocket(rfcommService, protectionLevel, device);
						socket.Connect();
						// Clearing device keeps the finally block from disposing it, because the
						// socket now uses it.
						device = null;
					}
					else
					{
						throw new ConnectionException("No services found");
					}
				}
				else
				{
					throw new ConnectionException("Access denied: " + status.ToString());
				}
			}
			catch (Exception e)
			{
				//Catch exception HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_AVAILABLE)
				if (e.HResult == (int)DEVICE_NOT_READY)
				{
					throw new ConnectionException("Bluetooth radio is currently disabled");
				}
				throw;
			}
			finally
			{
				if (device != null)
				{
					device.Dispose();
				}
			}

			return socket;
		}

        /// <summary>
        /// Throws if radio lookup returns null, so OpenConnection fails before any device lookup.
        /// </summary>
        private async static Task CheckRadioStatus()
        {
            DeviceInformation radioInfo = await BluetoothRadioHelper.GetRadioInfo();
            if (radioInfo == null)
            {
                throw new ConnectionException("No bluetooth radio found");
            }
        }

		public static string GetFriendlyNameFromDevice(string macAddress)
		{
			// btAddresses must be in hex format
			var btAddress = new BluetoothHelper().ConvertMacAddressToUlong(macAddress);
			// The using statement disposes the device after its name is read. A null device
			// instead leads to ConnectionException.
			using (var device = GetBluetoothDevice(btAddress))
			{
				if (device != null)
				{
					return device.Name;
				}
				else
				{
					throw new ConnectionException("Device not found.");
				}
			}
		}

		/// <summary>
		/// Returns an empty string for a null device; otherwise returns the host name's display
		/// name with all parentheses removed.
		/// </summary>
		public static string GetMacAddressFromDevice(BluetoothDevice device)
		{
			string result = "";			
			if (device != null)					 
			{				
				//Need to remove invariant characters from hostname
				result = Regex.Replace(device.HostName.DisplayName, "[()]", "");										
			}			
			return result;
		}
	}
}
