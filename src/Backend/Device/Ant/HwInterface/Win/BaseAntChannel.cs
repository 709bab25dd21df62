/*
 * Wraps one numbered ANT channel taken from a device. The constructor fetches the library channel
 * for Config.UserChannel and subscribes to it; each response is then logged when tracing is on,
 * copied into an AntResponse and handed to the subclass's DoInvokeResponse, which decides how it
 * reaches listeners registered through ChannelResponseEvent. Subclasses configure and open the
 * radio channel themselves. Dispose runs once: it detaches from the library channel, then
 * DoDispose drops the listeners and closes and disposes the channel.
 */
using System;
using ANT_Managed_Library;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
  public abstract class BaseAntChannel : IDisposable
  {
    protected static readonly ILogger Log = SydenorLogger.GetLogger();
    public delegate void OnChannelResponseCallback(AntChannelId channelId, AntResponse response);

    /// <summary>
    /// ANT+ channel access
    /// </summary>
    protected readonly ANT_Channel channel;

    /// <summary>
    /// Channel response event handler
    /// </summary>
    protected WeakEvent<OnChannelResponseCallback> channelResponseEvent;

    /// <summary>
    /// Listeners go into a WeakEvent field that subclasses read when forwarding responses.
    /// </summary>
    public event OnChannelResponseCallback ChannelResponseEvent
    {
      add => channelResponseEvent += value;
      remove => channelResponseEvent -= value;
    }

    /// <summary>
    /// Unlike the hardware interface, only the ANT adapter switch enables these traces.
    /// </summary>
    protected static bool Debug => Log.IsDebugEnabled && AppConfig.DebugAntAdapter;

    /// <summary>
    /// Set only after DoDispose returns, so a throwing DoDispose leaves the channel marked as not
    /// disposed.
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Configuration of that channel
    /// This property is construction initialized
    /// no change from outside
    /// </summary>
    public ChannelConfiguration Config { get; }


    protected BaseAntChannel(ANT_Device device, ChannelConfiguration config)
    {
      Config = config;
      channel = device.getChannel(config.UserChannel);
      // Subscribing in the constructor lets responses reach DoInvokeResponse as soon as a subclass
      // constructor opens the channel.
      channel.channelResponse += ChannelResponse;
    }

    public void Dispose()
    {
      // Repeated calls return here, so the library channel is closed and disposed only once.
      if (IsDisposed)
      {
        return;
      }

      // Detaching first stops responses from the closing channel reaching subclass code during
      // DoDispose.
      channel.channelResponse -= ChannelResponse;
      DoDispose();
      IsDisposed = true;
    }

    protected virtual void DoDispose()
    {
      // Dropping the listeners means nothing is forwarded after disposal.
      channelResponseEvent = null;
      if (channel != null)
      {
        channel.closeChannel();
        channel.Dispose();
      }
    }

    /// <summary>
    /// Logs the channel response and passes it on to <see cref="DoInvokeResponse"/>
    /// </summary>
    /// <param name="response"></param>
    private void ChannelResponse(ANT_Response response)
    {
      // Logging does not stop delivery, because LogChannelResponse catches its own exceptions.
      LogChannelResponse(response);

      DoInvokeResponse(new AntResponse(
        response.antChannel,
        response.timeReceived,
        response.responseID,
        response.messageContents));
    }
    
    protected abstract void DoInvokeResponse(AntResponse response);

    private static void LogChannelResponse(ANT_Response response)
    {
      if (!Debug)
      {
        return;
      }
      Log.Debug($"Channel response: {response.antChannel}, " +
                $"{(ANT_ReferenceLibrary.ANTMessageID)response.responseID}, " +
                $"{response.messageContents.ToHexString()}");
      // Any exception while decoding is caught and only logged, so ChannelResponse still passes
      // the response on.
      try
      {
        switch ((ANT_ReferenceLibrary.ANTMessageID) response.responseID)
        {
          case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
            switch (response.getChannelEventCode())
            {
              case ANT_ReferenceLibrary.ANTEventID.EVENT_TX_0x03:
                Log.Debug("Tx Send");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                Log.Debug("Search Timeout");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02:
                Log.Debug("Rx Fail");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_RX_FAILED_0x04:
                Log.Debug("Burst receive has failed");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05:
                Log.Debug("Transfer Completed");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06:
                Log.Debug("Transfer Failed");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                Log.Debug("Channel Closed");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                Log.Debug("Go to Search");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                Log.Debug("Channel Collision");
                break;
              case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_START_0x0A:
                Log.Debug("Burst Started");
                break;
              default:
                Log.Debug($"Unhandled Channel Event {response.getChannelEventCode().ToString()}");
                break;
            }
            break;

          // Data messages are covered by the raw trace line above and get no extra text.
          case ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
          case ANT_ReferenceLibrary.ANTMessageID.STANDARD_ACKNOWLDGE_DATA_0x4F:
          case ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
          case ANT_ReferenceLibrary.ANTMessageID.STANDARD_ADV_BROADCAST_DATA_0x5D:
          case ANT_ReferenceLibrary.ANTMessageID.STANDARD_ADV_ACK_DATA_0x5E:
          case ANT_ReferenceLibrary.ANTMessageID.STANDARD_ADV_BURST_DATA_0x5F:
            break;
          default:
            Log.Debug($"Unknown Message {response.responseID}");
            break;
        }
      }
      catch (Exception e)
      {
        Log.Debug($"Channel response processing failed with exception: {e.Message}");
      }
    }
    #region SafeInvoke

    protected static void SafeInvoke(WeakEvent<OnChannelResponseCallback> callback, AntChannelId channelId,
      AntResponse response)
    {
      // The arguments are passed in the delegate's parameter order, channel id then response,
      // together with the logger.
      ExceptionUtils.SafeInvoke(callback, new object[]
      {
        channelId, response
      }, Log);
    }

    #endregion
  }
}
