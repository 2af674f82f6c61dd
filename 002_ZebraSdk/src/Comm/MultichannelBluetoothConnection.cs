using Zebra.Sdk.Util;
using Zebra.Sdk.Util.Internal;

using System;
using System.Linq;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Comm;

/// <summary>
/// MultichannelBluetoothConnection provides two <seealso cref="Connection"/> instances
/// if you are able to connect to the printer.
/// </summary>
/// <remarks>
/// A raw <seealso cref="Connection"/> to send data to printer and a status <seealso cref="Connection"/>
/// to only communicate with printer for getting the status and settings. Use the getter message
/// to get the raw and settings connections.Remember to close both connections using the
/// Close method when you are done using them.
/// </remarks>
///
public class MultichannelBluetoothConnection : MultichannelConnection
{
  private String ConnectionBuilderPrefix
  {
    get { return "BT_MULTI"; }
  }


  protected MultichannelBluetoothConnection(Internal.ConnectionInfo connectionInfo)
  {
    String data = connectionInfo.GetMyData();
    // Accepts an optional "BT_MULTI:" prefix followed by a MAC address written as six
    // colon-separated hex pairs.
    String pattern = "^\\s*(" + ConnectionBuilderPrefix + ":)?([a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2}:[a-fA-F0-9]{2})\\s*$";
    var matches = RegexUtil.GetMatches(pattern: pattern, text: data);
    // A successful match holds the whole match and both groups, so fewer than three entries means
    // the MAC pattern failed.
    if (matches.Count < 3)
    {
      // backward compatibility changes
      var pattern2 = "(.*)mB=(.*?)&(.*)";
      matches = RegexUtil.GetMatches(pattern2, data);
      if (!matches.Any())
      {
        // Last fallback: a prefix-optional token with no colons, such as a MAC address written
        // without separators.
        pattern2 = "^\\s*(" + ConnectionBuilderPrefix + ":)?([^:]+)\\s*$";
        matches = RegexUtil.GetMatches(pattern: pattern2, text: data);
        if (!matches.Any())
        {
          throw new NotMyConnectionDataException("Bluetooth Connection doesn't understand " + data);
        }
      }
    }

    // Bluetooth is only supported when the helper reports Windows 10. On other systems
    // construction fails even though the data was accepted.
    var helper = new BluetoothHelper();
    if (helper.IsWindows10())
    {
      // The matched address is normalised before both channels are built from it.
      var macAddress = helper.FormatMacAddress(matches[2]);
      this.Init(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA,
          DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
    }
    else
    {
      throw new ConnectionException("Operating system not supported for Bluetooth connections");
    }
  }

  /// <summary>
  /// Constructor using mac address for bluetooth connectivity, maxTimeoutForRead and
  /// timeToWaitForMoreData.
  /// Both channels use given default values for maxTimeoutForRead and timeToWaitForMoreData.
  /// </summary>
  /// <param name="macAddress">the Bluetooth Mac address</param>
  ///
  public MultichannelBluetoothConnection(String macAddress)
      : this(macAddress, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
  {
  }

  /// <summary>
  /// Constructor allowing Bluetooth MAC address and maxTimeoutForRead and
  /// timeToWaitForMoreData to be set.
  /// Both channels use given the same given values for maxTimeoutForRead and timeToWaitForMoreData.
  /// </summary>
  /// <param name="macAddress">the Bluetooth Mac address</param>
  /// <param name="maxTimeoutForRead">the amount of time in milliseconds to continue
  /// to wait for response after receiving some data</param>
  /// <param name="timeToWaitForMoreData">the approximate time in milliseconds to wait
  /// to receive the first byte of a new response</param>
  ///
  public MultichannelBluetoothConnection(String macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
      : this(macAddress, maxTimeoutForRead, timeToWaitForMoreData, maxTimeoutForRead,
          timeToWaitForMoreData)
  {
  }

  /// <summary>
  /// Constructor allowing bluetooth mac address and
  /// separate maxTimeoutForRead and timeToWaitForMoreData to be set for 
  /// each channel
  /// </summary>
  /// <param name="macAddress">the Bluetooth Mac address</param>
  /// <param name="printingChannelMaxTimeoutForRead">the amount of time in milli seconds to continue
  /// to wait for response after receiving some data on printing channel</param>
  /// <param name="printingChannelTimeToWaitForMoreData">the approximate time in milli seconds to
  /// wait to receive the first byte of a new response on printing channel</param>
  /// <param name="statusChannelMaxTimeoutForRead">the amount of time in milli seconds to continue
  /// to wait for response after receiving some data on status channel</param>
  /// <param name="statusChannelTimeToWaitForMoreData">the approximate time in milli seconds
  /// to wait to receive the first byte of a new response on status channel</param>
  ///
  ///
  public MultichannelBluetoothConnection(String macAddress, int printingChannelMaxTimeoutForRead,
      int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead,
      int statusChannelTimeToWaitForMoreData)
  {
    Init(macAddress, printingChannelMaxTimeoutForRead,
        printingChannelTimeToWaitForMoreData, statusChannelMaxTimeoutForRead,
        statusChannelTimeToWaitForMoreData);
  }

  /// <summary>
  /// Pause in milliseconds between opening the printing channel and the status channel.
  /// </summary>
  static int STATUS_CHANNEL_OPEN_DELAY = 2000;

  /// <summary>
  /// Method which opens the printing and status channels.
  /// </summary>
  public override void Open()
  {
    //.NET code- we silently fail first time only due to the delay which is needed in between
    var isExceptionThrown = false;
    try
    {
      this.OpenPrintingChannel();
      isExceptionThrown = true;
    }
    catch (ConnectionException)
    {
    }

    //It seems that if one time out the next socket.connect() will also time out or it hangs longer than desired.
    Sleeper.Sleep(STATUS_CHANNEL_OPEN_DELAY);

    try
    {
      this.OpenStatusChannel();
      isExceptionThrown = true;
    }
    catch (ConnectionException)
    {
    }

    if (!isExceptionThrown)
    {
      throw new ConnectionException("Could not open connection");
    }
  }

  /// <summary>
  /// Method which closes the printing and status channels.
  /// </summary>
  public override void Close()
  {
    // The status channel is closed first. If closing it throws, the raw channel is not closed.
    settings.Close();
    raw.Close();
  }

  /// <summary>
  /// @see Connection#toString()
  /// </summary>
  public override String ToString()
  {
    // Assumes raw is a BluetoothConnection, which Init always creates.
    return "Bluetooth_MULTI:" + ((BluetoothConnection)raw).MACAddress + ":" + ((BluetoothConnection)raw).FriendlyName;
  }


  /// <summary>
  /// @see Connection#getSimpleConnectionName()
  /// </summary>
  public override string SimpleConnectionName
  {
    get { return ((BluetoothConnection)raw).SimpleConnectionName; }
  }

  /// <summary>
  /// Method to initialize the connection raw and settings.
  /// </summary>
  /// <param name="macAddress">the Bluetooth Mac address</param>
  /// <param name="printingChannelMaxTimeoutForRead">the amount of time in milli seconds to continue
  ///        to wait for response after receiving some data on printing channel</param>
  /// <param name="printingChannelTimeToWaitForMoreData">the approximate time in milli seconds to
  ///        wait to receive the first byte of a new response on printing channel</param>
  /// <param name="statusChannelMaxTimeoutForRead">the amount of time in milli seconds to continue
  ///        to wait for response after receiving some data on status channel</param>
  /// <param name="statusChannelTimeToWaitForMoreData">the approximate time in milli seconds
  ///        to wait to receive the first byte of a new response on status channel</param>
  ///
  private void Init(String macAddress, int printingChannelMaxTimeoutForRead, int printingChannelTimeToWaitForMoreData, int statusChannelMaxTimeoutForRead, int statusChannelTimeToWaitForMoreData)
  {
    // The raw channel carries print data and the settings channel carries status queries. Each
    // channel has its own timeouts.
    raw = new BluetoothConnection(macAddress, printingChannelMaxTimeoutForRead, printingChannelTimeToWaitForMoreData);
    settings = new BluetoothStatusConnection(macAddress, statusChannelMaxTimeoutForRead, statusChannelTimeToWaitForMoreData);
  }
}
