/*
 * Talks directly to a USB printer identified by a device symbolic name, through a UsbDevice that
 * opens, reads and writes. The connection-data constructor pulls the symbolic name out of an
 * optional USB_DIRECT: form and swaps in the full address of a discovered printer whose address
 * ends with it. The first Open loads the device attribute map, and for non-card printers it also
 * asks the printer for device.unique_id to set the serial number. Reads share temporaryReadBuffer:
 * BytesAvailable fills it with up to 1024 bytes, and Read and ReadChar take from it before going
 * back to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Device;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util;
using Zebra.Sdk.Util.Internal;


namespace Zebra.Sdk.Comm;

public class UsbConnection : ConnectionA, ConnectionI
{
  private readonly UsbUtils usbUtils = new UsbUtils();
  private string serialNumber;
  protected string symbolicName;
  /// <summary>
  /// Bytes pulled from the device by BytesAvailable that Read has not yet returned; null or empty
  /// means nothing is buffered.
  /// </summary>
  private byte[] temporaryReadBuffer;

  /// <summary>
  /// Created at construction, disposed and set to null by Close, and rebuilt by the next Open.
  /// </summary>
  private UsbDevice usbDevice;

  public UsbConnection(String symbolicName)
      : this(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
  {
  }

  public UsbConnection(String symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
  {
    CreateUsbConnection(symbolicName, maxTimeoutForRead, timeToWaitForMoreData);
  }

  private void CreateUsbConnection(String symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
    {
      throw new ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
    }

    this.symbolicName = symbolicName;
    this.maxTimeoutForRead = maxTimeoutForRead;
    this.timeToWaitForMoreData = timeToWaitForMoreData;

    // MaxReadTimeout is copied when the device is built; setting MaxTimeoutForRead later only
    // changes the field, which takes effect on the next device created in OpenPrinter after a
    // Close.
    usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead };
  }

  protected UsbConnection(ConnectionInfo connectionInfo)
  {
    string data = connectionInfo.GetMyData();
    String pattern = @"^\s*(USB_DIRECT:)?([^:]*(usb#vid\D){1}([a-f0-9]+)(\Dpid\D){1}([a-f0-9]+)[^:]+)\s*$";
    var matches = RegexUtil.GetMatches(pattern: pattern, text: data);
    if (matches.Count == 0)
    {
      throw new NotMyConnectionDataException("USB Connection doesn't understand " + data);
    }

    // Falls back to the whole data string when the match has fewer than three groups.
    symbolicName = data;

    if (matches.Count > 2)
    {
      symbolicName = matches[2];  // subset the symbolic name from the SDK uri
    }

    var zebraUsbPrinters = UsbDiscoverer.GetZebraUsbPrinters().ToList();
    foreach (var printer in zebraUsbPrinters)
    {
      if (printer.Address.EndsWith(symbolicName.Replace(@"\", "").Replace(@"?", "")))
      {
        symbolicName = printer.Address; //discovered printer returns with \??\ should not be replaced
      }
    }

    CreateUsbConnection(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
  }

  internal virtual List<DiscoveredPrinter> GetZebraUsbPrinters()
  {
    return UsbDiscoverer.GetZebraUsbPrinters().ToList();
  }


  public override void Open()
  {
    OpenPrinter();
  }

  /// <summary>
  /// Returns at once when already connected; a false result from Open and any non-connection
  /// exception both surface as one ConnectionException that names the symbolic name.
  /// </summary>
  private void OpenPrinter()
  {
    try
    {
      if (isDeviceConnected)
      {
        return;
      }

      if (usbDevice == null)
        usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead };

      // This must come before the device is opened, because the serial lookup opens and closes the
      // device itself and would otherwise close the connection just opened.
      LoadDeviceMap();

      isDeviceConnected = usbDevice.Open();

      if (!isDeviceConnected)
      {
        throw new Exception();
      }
    }
    catch (ConnectionException)
    {
      throw;
    }
    catch (Exception)
    {
      throw new ConnectionException("Unable to connect to USB device '" + symbolicName + "'");
    }
  }


  public override void Close()
  {
    ClosePrinter();
  }

  /// <summary>
  /// Disposing and clearing the device means a second Close does nothing more, and the next Open
  /// builds a new UsbDevice.
  /// </summary>
  private void ClosePrinter()
  {
    if (usbDevice != null)
    {
      usbDevice.Dispose();
      usbDevice = null;
    }

    isDeviceConnected = false;
  }


  public override void Write(byte[] data)
  {
    WriteToPrinter(data);
  }

  public override void Write(byte[] data, int offset, int length)
  {
    // The slice is copied because WriteToPrinter writes a whole array from index zero; offset 2
    // and length 3 on a 10-byte array give a 3-byte buffer.
    var buffer = new byte[length];
    Array.Copy(data, offset, buffer, 0, buffer.Length);
    WriteToPrinter(buffer);
  }

  private void WriteToPrinter(byte[] data)
  {
    usbDevice.Write(data, data.Length);
    WriteToLogStream(data, 0, data.Length);
  }


  public override int ReadChar()
  {
    if (Connected)
    {
      var readData = Read(1);

      if (readData == null || readData.Length == 0)
      {
        return -1;
      }

      // The byte widens to 0–255, so a real byte never collides with the -1 for no data.
      return readData[0];
    }

    return -1;
  }

  /// <summary>
  /// With 5 bytes buffered, Read(2) returns the first 2 and keeps 3, while Read(10) or Read(-1)
  /// returns all 5 and clears the buffer. With nothing buffered, Read(1) pulls up to 1024 bytes
  /// into the buffer and returns one. Read(0) with data buffered returns an empty array. The result
  /// is null when neither the device nor the buffer has data.
  /// </summary>
  public override byte[] Read(int maxBytesToRead)
  {
    byte[] buffer = null;

    // Requests for more than one byte go straight to the device only while temporaryReadBuffer is
    // empty, so bytes already buffered there are returned first.
    if (maxBytesToRead > 1 && (temporaryReadBuffer == null || temporaryReadBuffer.Length == 0))
    {
      buffer = usbDevice.Read(maxBytesToRead);
    }
    else
    {
      // This fills temporaryReadBuffer from the device when it is empty. Negative counts return
      // everything buffered.
      BytesAvailable();
      if (temporaryReadBuffer != null)
      {
        if ((maxBytesToRead < 0) || (maxBytesToRead >= temporaryReadBuffer.Length))
        {
          buffer = new byte[temporaryReadBuffer.Length];
          Array.Copy(temporaryReadBuffer, 0, buffer, 0, temporaryReadBuffer.Length);
          temporaryReadBuffer = null;
        }
        else
        {
          buffer = new byte[maxBytesToRead];
          Array.Copy(temporaryReadBuffer, 0, buffer, 0, maxBytesToRead);
          var length = temporaryReadBuffer.Length - maxBytesToRead;
          var tempTempBuf = new byte[length];
          Array.Copy(temporaryReadBuffer, maxBytesToRead, tempTempBuf, 0, length);
          temporaryReadBuffer = tempTempBuf;
        }
      }
    }

    return buffer;
  }

  /// <summary>
  /// When the buffer is empty, this reads up to 1024 bytes from the device and keeps them, so
  /// calling it consumes device data that later reads return. A reply of a single zero byte counts
  /// as no data and is dropped. Any failure becomes a ConnectionException.
  /// </summary>
  public override int BytesAvailable()
  {
    int bytesAvailable;

    try
    {
      if (temporaryReadBuffer != null && temporaryReadBuffer.Length > 0)
      {
        bytesAvailable = temporaryReadBuffer.Length;
      }
      else
      {
        temporaryReadBuffer = usbDevice.Read(1024);

        if (temporaryReadBuffer == null)
        {
          bytesAvailable = 0;
        }
        else if (temporaryReadBuffer.Length == 1 && temporaryReadBuffer[0] == 0)
        {
          bytesAvailable = 0;
          temporaryReadBuffer = null;
        }
        else
        {
          bytesAvailable = temporaryReadBuffer.Length;
        }
      }
    }
    catch (Exception)
    {
      throw new ConnectionException("Failed to read from the USB port: " + symbolicName);
    }

    return bytesAvailable;
  }


  /// <summary>
  /// Method to load the USB device map if it has not been loaded yet   
  /// </summary>
  private void LoadDeviceMap()
  {
    // The map is loaded only while it is missing or empty, and the serial is fetched only on that
    // load. It is assigned to the device every time because Close throws the device away.
    if (ConnectionAttributes == null || ConnectionAttributes.Count == 0)
    {
      ConnectionAttributes = usbUtils.LoadDeviceIdMap(symbolicName, usbDevice);

      if (string.IsNullOrEmpty(serialNumber))
      {
        serialNumber = GetSerialNumber();
      }
    }

    usbDevice.ConnectionAttributes = ConnectionAttributes;
  }

  public override string SimpleConnectionName
  {
    // Null until the attribute map is loaded by the first Open, in which case ToString yields just
    // "USB_DIRECT:".
    get { return ConnectionAttributes != null && ConnectionAttributes.ContainsKey("ADDRESS") ? ConnectionAttributes["ADDRESS"] : null; }
  }

  public virtual string SerialNumber
  {
    get { return serialNumber; }
  }

  private String ConnectionBuilderPrefix
  {
    get { return "USB_DIRECT"; }
  }

  public override string ToString()
  {
    return ConnectionBuilderPrefix + ":" + SimpleConnectionName;
  }


  /// <summary>
  /// Builds a default USB connection re-establisher
  /// </summary>
  public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
  {
    // Card printers, as judged from the attribute map, get a reestablisher loaded through
    // ReflectionUtil; the threshold is narrowed to int for it.
    if (usbUtils.IsCardPrinter(ConnectionAttributes))
    {
      return ReflectionUtil.LoadUsbCardConnectionReestablisher(this, (int)thresholdTime);
    }
    return new UsbConnectionReestablisher(this, thresholdTime);
  }

  /// <summary>
  /// Gets or sets the maximum timeout (in milliseconds) to wait while attempting to read a new message.
  /// </summary>
  public override int MaxTimeoutForRead
  {
    get
    {
      return maxTimeoutForRead;
    }
    set
    {
      maxTimeoutForRead = value;
    }
  }

  public override String Manufacturer
  {
    get { return ConnectionAttributes != null && ConnectionAttributes.ContainsKey("MFG") ? ConnectionAttributes["MFG"] : null; }
  }

  internal Dictionary<string, string> ConnectionAttributes
  {
    get; private set;
  }

  /// <summary>
  /// Internal method to get the serial number of this <seealso cref="UsbConnection"/> object.
  /// </summary>
  /// <returns>
  /// serial number of this <seealso cref="UsbConnection"/> object
  /// </returns>
  private string GetSerialNumber()
  {
    // The map must hold SERIAL_NUMBER, since the Dictionary indexer throws for a missing key; card
    // printers keep this value as is.
    string serial = ConnectionAttributes["SERIAL_NUMBER"];

    if (!usbUtils.IsCardPrinter(ConnectionAttributes))
    {
      try
      {
        usbDevice.Open();
        // Sends a getvar request for device.unique_id and reads up to 1024 bytes of reply; a
        // non-empty reply, with its quotes stripped, replaces both the returned serial and the map
        // entry.
        WriteToPrinter(Encoding.UTF8.GetBytes("! U1 getvar \"device.unique_id\"\r\n"));

        string serialFromPrinter = Encoding.UTF8.GetString(usbDevice.Read(1024));

        if (!string.IsNullOrEmpty(serialFromPrinter))
        {
          // Strip quotes in unique ID
          serial = serialFromPrinter.StripQuotes();

          ConnectionAttributes["SERIAL_NUMBER"] = serial;
        }
      }
      catch (ConnectionException)
      {
        // Not all Zebra printers will support the "device.unique_id"  variable
        // In this case, we will leave the serial number unchanged.  
      }
      finally
      {
        // The device is closed whatever happened, including non-connection exceptions that
        // propagate, and ConnectionExceptions from the close itself are ignored.
        try
        {
          usbDevice.Close();
        }
        catch (ConnectionException)
        {
        }
      }
    }

    return serial;
  }
}
