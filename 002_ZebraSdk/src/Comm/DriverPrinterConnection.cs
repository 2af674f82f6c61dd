/*
 * Connects to a printer installed under a Windows printer driver, chosen by its printer name. Open
 * only succeeds once that name is found among the discovered driver printers. Writes pass through
 * a temporary file handed to the driver, and reads pull binary data from the driver. The bOut
 * stream holds bytes fetched but not yet consumed: BytesAvailable fills it, ReadChar takes one
 * byte and keeps the rest, and Read returns it ahead of fresh printer data, then resets it.
 * Dispose releases both the buffer and the driver object.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Usb.Driver;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util;

namespace Zebra.Sdk.Comm;

public class DriverPrinterConnection : ConnectionA, IDisposable
{
  /// <summary>
  /// Bytes already taken from the driver but not yet returned to the caller; Read and ReadChar
  /// replace it with a fresh stream once they consume it, and Dispose sets it to null.
  /// </summary>
  private MemoryStream bOut;

  /// <summary>
  /// Created lazily by the first Open and reused on later opens; Dispose releases it.
  /// </summary>
  private UsbDeviceDriver usbDeviceDriver;

  /// <summary>
  /// Group 2 of the match is the printer name, after an optional case-insensitive "USB:" prefix, so
  /// "USB:ZDesigner" and "ZDesigner" both give PrinterName "ZDesigner"; data holding a second colon
  /// does not match and is rejected.
  /// </summary>
  protected DriverPrinterConnection(Internal.ConnectionInfo connectionInfo)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
    {
      throw new NotMyConnectionDataException("Invalid OS");
    }

    String data = connectionInfo.GetMyData();
    String pattern = @"^\s*((?i)USB:)?([^:]+)\s*$";
    var matches = RegexUtil.GetMatches(pattern: pattern, text: data);
    if (matches.Count == 0)
    {
      throw new NotMyConnectionDataException("USB Connection doesn't understand " + data);
    }


    PrinterName = matches[2];
    maxTimeoutForRead = ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ;
    timeToWaitForMoreData = ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
    bOut = new MemoryStream();
  }

  public DriverPrinterConnection(String printerName)
      : this(
          printerName, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
  {
  }

  /// <summary>
  /// Only the OS is checked here; whether a printer with this name is installed is left to Open.
  /// </summary>
  public DriverPrinterConnection(String printerName, int maxTimeoutForRead, int timeToWaitForMoreData)
  {
    if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
    {
      throw new ConnectionException("Invalid OS");
    }

    this.maxTimeoutForRead = maxTimeoutForRead;
    this.timeToWaitForMoreData = timeToWaitForMoreData;

    PrinterName = printerName;
    bOut = new MemoryStream();
  }

  private String ConnectionBuilderPrefix
  {
    get { return "USB"; }
  }

  public String PrinterName { get; }

  /// <summary>
  /// Does nothing when already connected, so repeated calls do not reopen the driver.
  /// </summary>
  public override void Open()
  {
    if (Connected)
    {
      return;
    }

    // validate that the printer exists

    var isPrinterInstalled = false;

    var printers = UsbDiscoverer.GetZebraDriverPrinters();

    foreach (DiscoveredPrinterDriver printer in printers)
    {
      // The name must match exactly, case included, since string.Equals compares ordinally.
      if (printer.PrinterName.Equals(PrinterName))
      {
        isPrinterInstalled = true;
        break;
      }
    }

    if (!isPrinterInstalled)
    {
      throw new ConnectionException("No installed printer named " + PrinterName);
    }

    if (usbDeviceDriver == null)
      usbDeviceDriver = new UsbDeviceDriver();

    if (!usbDeviceDriver.OpenPrinter(PrinterName))
    {
      throw new ConnectionException("Failed to open printer " + PrinterName);
    }

    // Set only after the driver opens the printer, so any earlier throw leaves Connected false.
    isDeviceConnected = true;
  }


  /// <summary>
  /// Does nothing when not connected; if the driver fails to close, the throw comes before the flag
  /// is cleared, so the connection still reports as connected.
  /// </summary>
  public override void Close()
  {
    if (Connected)
    {
      if (!usbDeviceDriver.ClosePrinter(PrinterName))
      {
        throw new ConnectionException("Failed to close printer " + PrinterName);
      }

      isDeviceConnected = false;
    }
  }

  /// <summary>
  /// Buffered bytes come first, then the new driver data: 3 buffered bytes plus 5 from the printer
  /// give an 8-byte array with the buffered 3 at the front. Returns null, not an empty array, when
  /// not connected.
  /// </summary>
  public override byte[] Read()
  {
    if (Connected)
    {
      var bytesFromBuffer = bOut.Length > 0 ? bOut.ToArray() : Array.Empty<byte>();
      var bytesFromPrinter = ReadFromPrinter();

      var rv = new byte[bytesFromPrinter.Length + bytesFromBuffer.Length];
      Array.Copy(bytesFromBuffer, 0, rv, 0, bytesFromBuffer.Length);
      Array.Copy(bytesFromPrinter, 0, rv, bytesFromBuffer.Length, bytesFromPrinter.Length);

      bOut = new MemoryStream();
      return rv;
    }

    return null;
  }

  /// <summary>
  /// Asks the driver only when nothing is buffered. From a reply "ABC" it returns 0x41 and keeps
  /// "BC" in bOut for the next call; -1 means no data or not connected.
  /// </summary>
  public override int ReadChar()
  {
    if (Connected)
    {
      byte[] bytesFromBuffer;
      if (bOut.Length == 0)
      {
        bytesFromBuffer = ReadFromPrinter();
      }
      else
      {
        bytesFromBuffer = bOut.ToArray();
      }

      if (bytesFromBuffer.Length == 0)
      {
        return -1;
      }

      bOut = new MemoryStream();
      bOut.Write(bytesFromBuffer, 1, bytesFromBuffer.Length - 1);

      return bytesFromBuffer[0] & 0xFF;
    }

    return -1;
  }

  /// <summary>
  /// Each write gets its own temp file, which the finally block deletes whether or not the driver
  /// accepts it. ConnectionException passes through unchanged, and other failures such as file I/O
  /// errors are wrapped in one.
  /// </summary>
  public override void Write(byte[] data, int offset, int length)
  {
    if (!Connected)
    {
      throw new ConnectionException("The connection is not open");
    }

    var filepath = "";
    try
    {
      // The driver only accepts a file, so the data is staged in a temp file of its own for
      // each write.
      filepath = Path.GetTempFileName();

      using (var fout = new FileStream(filepath, FileMode.Create))
      {
        fout.Write(data, offset, length);
        fout.Flush();
      }

      if (!usbDeviceDriver.SendFileToPrinter(PrinterName, filepath))
      {
        throw new ConnectionException("Error writing to connection: " + PrinterName);
      }

      // Data is logged only after the driver has accepted the file.
      WriteToLogStream(data, offset, length);
    }
    catch (ConnectionException)
    {
      throw;
    }
    catch (Exception e)
    {
      throw new ConnectionException(e.Message, e);
    }
    finally
    {
      // filepath stays empty if creating the temp file threw, so nothing is deleted then.
      if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
        File.Delete(filepath);
    }
  }

  /// <summary>
  /// Calls the driver only when connected and nothing is buffered. Fetched bytes are kept in bOut,
  /// so the next Read or ReadChar returns them instead of losing them. In every other case it
  /// reports the buffered length.
  /// </summary>
  public override int BytesAvailable()
  {
    var bytesAvailable = 0;

    if (Connected && bOut.Length == 0)
    {
      var tmpBytes = ReadFromPrinter();

      if (tmpBytes.Length < 0)
      {
        throw new ConnectionException("Failed to read from the USB port: " + PrinterName);
      }
      else if (tmpBytes.Length == 0)
      {
        return 0;
      }
      else
      {
        try
        {
          bOut.Write(tmpBytes, 0, tmpBytes.Length);
        }
        catch (IOException)
        {
          throw new ConnectionException("Failed to read from the USB port: " + PrinterName);
        }

        bytesAvailable += tmpBytes.Length;
      }
    }
    else
    {
      bytesAvailable = (int)bOut.Length;
    }

    return bytesAvailable;
  }

  /// <summary>
  /// Each call takes whatever the driver currently holds; it relies on Open having created
  /// usbDeviceDriver.
  /// </summary>
  protected byte[] ReadFromPrinter()
  {
    return usbDeviceDriver.GetBinaryDataFromPrinter(PrinterName);
  }

  public override string ToString()
  {
    // Gives "USB:" plus the name, the same form the connection-data constructor accepts.
    return ConnectionBuilderPrefix + ":" + PrinterName;
  }

  public override string SimpleConnectionName
  {
    get { return PrinterName; }
  }

  public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
  {
    return new Internal.DriverConnectionReestablisher(this, thresholdTime);
  }

  #region IDisposable Support

  private bool disposedValue = false; // To detect redundant calls

  /// <summary>
  /// Only the first call does any work; it disposes the buffer and the driver object but does not
  /// call Close first.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (!disposedValue)
    {
      if (disposing)
      {
        if (bOut != null)
        {
          bOut.Dispose();
          bOut = null;
        }

        if (usbDeviceDriver != null)
          usbDeviceDriver.Dispose();
      }

      disposedValue = true;
    }
  }

  // This code added to correctly implement the disposable pattern.
  public void Dispose()
  {
    // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
    Dispose(true);
  }

  #endregion
}
