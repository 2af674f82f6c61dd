/*
 * Static helpers that use the Windows Runtime Bluetooth APIs to turn a MAC address string into a
 * device and open an RFCOMM socket to the service whose UUID matches a channel id. OpenConnection
 * first checks that a radio exists, then looks up the device with a bounded wait. It next requests
 * access, searches the uncached RFCOMM services up to twice, and hands the device to a
 * ZebraBluetoothSocket and connects. The device object is disposed in finally unless Connect has
 * returned, at which point the socket keeps it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Networking;
using Windows.Networking.Sockets;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm.Internal;

internal class BluetoothDeviceHelper
{
  /// <summary>
  /// Kept as uint because the value has its high bit set; it is compared against Exception.HResult
  /// through an int cast.
  /// </summary>
  internal static uint DEVICE_NOT_READY = 0x800710DF;

  private const int WAIT_FOR_SERVICES_TIMEOUT = 5000;
  private const int WAIT_FOR_DEVICE_TIMEOUT = 5000;

  public static BluetoothDevice GetBluetoothDevice(UInt64 btAddress)
  {
    IAsyncOperation<BluetoothDevice> deviceOperation = BluetoothDevice.FromBluetoothAddressAsync(btAddress);

    // Waits at most 5000 ms and returns null on timeout or when the lookup yields no device, so
    // callers must check for null.
    return deviceOperation.AsTask().Wait(WAIT_FOR_DEVICE_TIMEOUT) ? deviceOperation.GetResults() : null;
  }

  public static async Task<ZebraBluetoothSocket> OpenConnection(string macAddress, Guid channelId, SocketProtectionLevel protectionLevel)
  {
    await CheckRadioStatus();

    BluetoothDevice btDevice = null;
    ZebraBluetoothSocket bluetoothSocket = null;

    UInt64 btAddress = new BluetoothHelper().ConvertMacAddressToUlong(macAddress);

    try
    {
      btDevice = GetBluetoothDevice(btAddress);

      if (btDevice == null)
      {
        throw new ConnectionException("Device not found.");
      }

      DeviceInformationPairing pairing = btDevice.DeviceInformation.Pairing;


      // Access must be Allowed before services are queried; any other status ends in "Access
      // denied" with the status appended.
      DeviceAccessStatus accessStatus = await btDevice.RequestAccessAsync();


      if (accessStatus == DeviceAccessStatus.Allowed)
      {
        RfcommDeviceService service = null;
        int retry = 0;
        // At most two attempts, 100 ms apart; a query that times out or returns null counts as an
        // attempt. Two misses leave retry at 2 and service null, which ends in "No services
        // found".
        while (true)
        {
          IAsyncOperation<RfcommDeviceServicesResult> serviceOperation = btDevice.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);
          if (serviceOperation.AsTask().Wait(WAIT_FOR_SERVICES_TIMEOUT) && serviceOperation.GetResults() != null)
          {
            foreach (RfcommDeviceService tempService in serviceOperation.GetResults().Services)
            {
              if (tempService.ServiceId.Uuid.Equals(channelId))
              {
                service = tempService;
                break;
              }
            }
          }

          if (service != null || ++retry >= 2)
          {
            break;
          }
          Sleeper.Sleep(100);
        }

        if (service != null)
        {
          bluetoothSocket = new ZebraBluetoothSocket(service, protectionLevel, btDevice);

          bluetoothSocket.Connect();

          // Clearing the local hands ownership to the socket, so the finally block does not
          // dispose a device the socket still uses.
          btDevice = null;
        }
        else
        {
          throw new ConnectionException("No services found");
        }
      }
      else
      {
        throw new ConnectionException("Access denied: " + accessStatus);
      }
    }
    catch (System.Exception ex)
    {
      // This is the offical hresult returned by the system if the radio is turned off

      if (ex.HResult == (int)BluetoothDeviceHelper.DEVICE_NOT_READY)
        throw new ConnectionException("Bluetooth radio is currently disabled");
      else
        throw;
    }
    finally
    {
      if (btDevice != null)
      {
        btDevice.Dispose();
        btDevice = null;
      }
    }

    return bluetoothSocket;
  }

  private static async Task CheckRadioStatus()
  {
    DeviceInformation btDeviceInfo = await BluetoothRadioHelper.GetRadioInfo();

    if (btDeviceInfo == null)
    {
      throw new ConnectionException("No bluetooth radio found");
    }
  }

  /// <summary>
  /// The using block disposes the looked-up device; a lookup that times out or finds nothing ends
  /// in "Device not found."
  /// </summary>
  public static String GetFriendlyNameFromDevice(string macAddress)
  {
    var helper = new BluetoothHelper();
    UInt64 btAddress = helper.ConvertMacAddressToUlong(macAddress);
    using (BluetoothDevice device = GetBluetoothDevice(btAddress))
    {
      if (device != null)
      {
        return device.Name;
      }

      throw new ConnectionException("Device not found.");
    }
  }

  /// <summary>
  /// Only parentheses are stripped from the host display name, so a name wrapped in them comes back
  /// bare; a null device gives an empty string.
  /// </summary>
  public static string GetMacAddressFromDevice(BluetoothDevice device)
  {
    string formattedMacAddress = "";
    if (device != null)
    {
      formattedMacAddress = Regex.Replace(device.HostName.DisplayName, "[()]", "");
    }

    return formattedMacAddress;
  }
}
