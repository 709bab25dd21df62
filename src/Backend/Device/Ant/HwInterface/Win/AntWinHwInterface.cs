/*
 * Drives a single USB ANT stick on Windows through the ANT managed library. GetInterface lazily
 * creates the shared instance and runs Init, which resets the device, enables extended messages,
 * sets the ANT+ network key and reads the channel count. Recovery is tied to state changes:
 * entering NotReady starts a one-second timer that keeps retrying Init, and reaching Ready stops
 * it; a lost serial connection drops the device back to NotReady, which starts that loop. One
 * dictionary holds the channels by number: number 0 is the background scan slot, and device
 * channels, or null reservations for them, use 1 up to channelCount - 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Device.Ant.HwInterface.Extensions;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Task = System.Threading.Tasks.Task;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
  /// <summary>
  /// Windows ANT hw interface
  /// </summary>
  public sealed class AntWinHwInterface : BaseAntHwInterface
  {
    private static readonly ILogger Log = SydenorLogger.GetLogger();

    /// <summary>
    /// Debug tracing needs both the logger's debug level and one of the two adapter debug switches.
    /// </summary>
    private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);
    
    private static bool Info => Log.IsInfoEnabled;

    /// <summary>
    /// ANT USB device
    /// </summary>
    private ANT_Device device { get; set; }

    /// <summary>
    /// channel ID/BaseAntChannel dictionary
    /// </summary>
    private readonly Dictionary<int, BaseAntChannel> channels = new Dictionary<int, BaseAntChannel>();

    /// <summary>
    /// Number of available channels
    /// </summary>
    private int channelCount;

    /// <summary>
    /// Singleton interface instance
    /// </summary>
    private static AntWinHwInterface hwInterface;

    /// <summary>
    /// Getter for interface instance
    /// </summary>
    /// <returns></returns>
    public static AntWinHwInterface GetInterface()
    {
      // The instance is reused until DoDispose clears it; a failed Init still returns the
      // instance, left in NotReady so its retry timer can bring the stick up later.
      if (hwInterface != null)
      {
        return hwInterface;
      }

      // Assigned before Init because the retry timer's callback calls Init through this static
      // field.
      hwInterface = new AntWinHwInterface();
      try
      {
        if (Debug)
        {
          Log.Debug($"{nameof(AntWinHwInterface)} First Init started");
        }
        hwInterface.Init();
      }
      catch (ANT_Exception e)
      {
        // Having no stick plugged in, or a failed configuration step, lands here; the change to
        // NotReady starts the retry timer.
        Log.Info(e, $"Unable to initialize {nameof(AntWinHwInterface)}: {e.Message}");
        hwInterface.AntState = AntState.NotReady;
      }
      catch (DllNotFoundException e)
      {
        // The logger returned by OncePerApp may be null, in which case nothing is written; the
        // timer callback discards this same error without logging.
        Log.OncePerApp(nameof(AntWinHwInterface), nameof(DllNotFoundException))?
          .Warn(e, $"Unable to initialize {nameof(AntWinHwInterface)}: {e.Message}");
        hwInterface.AntState = AntState.NotReady;
      }

      return hwInterface;
    }

    public override AntState AntState
    {
      get => base.AntState;
      protected set
      {
        // Side effects run only on an actual change. After a connection loss, Ready to NotReady
        // starts the timer; a later DisposeDevice(false) inside the timer callback sets NotReady
        // again, changes nothing and leaves the running timer alone.
        var oldValue = base.AntState;
        base.AntState = value;
        if (value != oldValue)
        {
          switch (value)
          {
            case AntState.Disposed:
              break;
            case AntState.NotReady:
              InitTimer();
              break;
            case AntState.Ready:
              DisposeTimer();
              break;
            default:
              // Any other enum value throws, after base.AntState has already been updated.
              throw new ArgumentOutOfRangeException(nameof(value), value, null);
          }
        }
      }
    }

    /// <summary>
    /// The timer is disposed first so no further ticks are scheduled to re-run Init during
    /// teardown; clearing the static field makes the next GetInterface build a fresh instance.
    /// </summary>
    protected override void DoDispose()
    {
      Log.Debug($"Disposing {nameof(AntWinHwInterface)}...");
      DisposeTimer();
      DisposeDevice(true);
      hwInterface = null;
      Log.Debug($"{nameof(AntWinHwInterface)} disposed");
    }

    private void InitTimer()
    {
      DisposeTimer();
      // A due time of 0 makes the first retry run at once, then every 1000 ms; disposing any
      // previous timer first keeps one timer in the field.
      timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, 0, 1000);
    }

    private void DisposeDevice(bool disposing)
    {
      // The discovery callback is dropped first so no scan result is passed on while channels
      // close.
      channelDiscoveredCallback = null;
      // Close background scan channels
      for (var ch = 0; ch < 1; ch++)
      {
        // The loop covers only number 0, the slot closed as the background scan in DoStopScan too.
        CloseBackgroundScan((byte) ch);
      }

      // With 8 channels, this closes 1 through 7; numbers with no entry are skipped, and null
      // reservations are simply removed.
      for (byte channel = 1; channel < channelCount; channel++)
      {
        CloseAndDisposeChannel(channel);
      }

      if (device != null)
      {
        // Handlers are detached before Dispose so late responses or serial errors from this device
        // no longer reach this instance.
        device.deviceResponse -= DeviceResponse; //*Note*: the deviceResponse event must also be unregistered
        device.serialError -= SerialErrorHandler;
        try
        {
          // Dispose failures are only logged, so the state update below still happens.
          device.Dispose();
        }
        catch (Exception e)
        {
          Log.Debug(e, $"Unable to dispose ANT device: {e.Message}");
        }

        device = null;
      }
      // False, used on a lost connection, sets NotReady, which starts the reconnect timer when
      // coming from Ready; true sets Disposed.
      AntState = disposing ? AntState.Disposed : AntState.NotReady;
    }

    protected override bool DoStartScan(ChannelDiscoveredCallback callback)
    {
      try
      {
        // The callback is set before the scan channel opens and is cleared again if opening
        // throws.
        channelDiscoveredCallback = callback;
        OpenBackgroundScanChannel(ChannelConfiguration.AntPlusScanChannelConfiguration());
        return true;
      }
      catch (ANT_Exception)
      {
        channelDiscoveredCallback = null;
        return false;
      }
    }

    protected override void DoStopScan()
    {
      channelDiscoveredCallback = null;
      CloseBackgroundScan(0);
    }

    /// <summary>
    /// Returns free channel number
    /// </summary>
    /// <returns></returns>
    private int AssignChannelNumber(AntChannelId channelId)
    {
      // A ChannelId that already holds a channel keeps its number, so connecting it twice does not
      // use a second slot; null reservations fail the match and are skipped.
      var userChannel = channels.Values.FirstOrDefault(channel => channel?.Config.ChannelId.Equals(channelId) ?? false)?
        .Config.UserChannel;
      if (userChannel != null)
      {
        return userChannel.Value;
      }

      // Otherwise the lowest free number from 1 up is reserved with a null entry until OpenChannel
      // fills it. With channelCount 8 and keys {0, 1, 2}, this returns 3; with keys 0 to 7 all
      // taken, -1.
      for (byte channel = 1; channel < channelCount; channel++)
      {
        if (!channels.ContainsKey(channel))
        {
          // free channel found
          channels[channel] = null;
          return channel;
        }
      }

      Log.Warn("AntWinHwInterface: No more ANT+ channel available!");
      return -1;
    }

    public override bool WriteData(ChannelConfiguration config, byte[] data,
      WriteDataCallback writeDataCallback = null)
    {
      // A reserved slot whose channel never opened holds null, fails the type check below and logs
      // the wrong-channel warning.
      if (!channels.TryGetValue(config.UserChannel, out var channel))
      {
        Log.Warn($"Trying to write to missing channel {config}.");
        return false;
      }

      if (!(channel is AntChannel antChannel))
      {
        Log.Warn($"Trying to write to wrong channel {config}.");
        return false;
      }

      // The acknowledged send runs on the thread pool, and the continuation runs on the caller's
      // synchronization context, so WriteData must be called where one exists, such as the UI
      // thread. The callback gets true only for MessagingReturnCode.Pass, and is skipped if the
      // task was cancelled or this instance was disposed meanwhile.
      Task.Run(() => antChannel.SendAcknowledgedData(data)).ContinueWith(task =>
      {
        if (task.IsCanceled || IsDisposed)
        {
          return;
        }

        SafeInvoke(writeDataCallback, this, config.ChannelId, task.Result == MessagingReturnCode.Pass);
      }, TaskScheduler.FromCurrentSynchronizationContext());

      // True only means the send was started; the outcome arrives through writeDataCallback.
      return true;
    }

    protected override ChannelConfiguration CreateChannelConfiguration(AntChannelId channelId)
    {
      var channel = AssignChannelNumber(channelId);
      // -1 means no free slot; the upper bound keeps the byte cast below from wrapping.
      if (channel < 0 || channel > 255)
      {
        Log.Warn($"{nameof(AntWinHwInterface)}: No more free ANT channels");
        return null;
      }
      return AntChannelFactory.CreateConnectDeviceConfig((byte)channel, channelId);
    }

    protected override bool DoConnectChannel(ChannelConfiguration config)
    {
      // Null is what CreateChannelConfiguration returns when no slot was free.
      if (config == null)
      {
        return false;
      }

      try
      {
        // An ANT_Exception during channel setup yields false, and the null reservation stays until
        // the channel is released.
        OpenChannel(config);
        return true;
      }
      catch (ANT_Exception)
      {
        return false;
      }
    }

    protected override void DoReleaseChannel(ChannelConfiguration config)
    {
      CloseAndDisposeChannel(config.UserChannel);
    }

    private void Init()
    {
      // Throwing before any device object exists keeps the interface in NotReady until a stick is
      // plugged in.
      if (ANT_Common.getNumDetectedUSBDevices() <= 0)
      {
        // No USB device found, exit
        throw new ANT_Exception($"No USB device available");
      }

      // Setup runs only when no device exists; otherwise Init just sets Ready. A device left from
      // a failed setup is disposed by the timer callback before it calls Init again.
      if (device == null)
      {
        device = new ANT_Device();
        device.deviceResponse += DeviceResponse;
        device.serialError += SerialErrorHandler;
        device.ResetSystem();

        if (Debug)
        {
          Log.Debug($"{nameof(AntWinHwInterface)} Device created");
        }
        // Extended output with RSSI and device ID is tried first; if refused,
        // enableRxExtendedMessages is the fallback, and Init aborts only when both fail.
        if (!device.setLibConfig(ANT_ReferenceLibrary.LibConfigFlags.MESG_OUT_INC_RSSI_0x40 |
                                 ANT_ReferenceLibrary.LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80, 500))
        {
          Log.Once(nameof(Init), nameof(device.setLibConfig))?
            .Warn($"{nameof(AntWinHwInterface)} Unable to set {nameof(device.setLibConfig)}");
          if (!device.enableRxExtendedMessages(true, 500))
          {
            throw new ANT_Exception($"{nameof(AntWinHwInterface)} Unable to set enableRxExtendedMessages");
          }
        }

        // Network slot 0 gets the ANT+ key; failure aborts Init like the checks above.
        if (!device.setNetworkKey(0, AntApi.NetworkKeyAntPlus, 33))
        {
          throw new ANT_Exception($"{nameof(AntWinHwInterface)} Unable to set {nameof(device.setNetworkKey)} ANT+");
        }

        // Bookkeeping restarts empty for the new device, and channelCount bounds the numbers used
        // by AssignChannelNumber and DisposeDevice.
        channels.Clear();
        channelCount = device.getNumChannels();
        if (channelCount < 8)
        {
          Log.Warn($"{nameof(AntWinHwInterface)} channels count: {channelCount}");
        }
        else if (Debug)
        {
          Log.Debug($"{nameof(AntWinHwInterface)} channels count: {channelCount}");
        }
      }

      // Going from NotReady to Ready stops the retry timer through the state setter.
      AntState = AntState.Ready;
      if (Debug)
      {
        Log.Debug($"{nameof(AntWinHwInterface)} Initialized");
      }
    }

    private void DisposeTimer()
    {
      if (timer != null)
      {
        timer.Dispose();
        timer = null;
      }
    }

    private Timer timer;
    private void TimerCallback(object state)
    {
      // A tick queued before DisposeTimer ran sees the cleared field and returns.
      if (timer == null)
      {
        return;
      }

      if (AntState == AntState.Ready)
      {
        Log.Warn("Device ready, why timer run?");
        DisposeTimer();
        return;
      }
      
      // A device left from a failed Init is torn down so Init builds a fresh one; the NotReady
      // this sets is no change and keeps the timer running.
      if (device != null)
      {
        Log.Warn("Device should be null now");
        DisposeDevice(false);
      }

      try
      {
        // A failure just waits one second for the next tick; success sets Ready, which disposes
        // this timer.
        hwInterface.Init();
      }
      catch (ANT_Exception)
      {
        // Dongle still not ready
      }
      catch (DllNotFoundException)
      {
        //do nothing
      }
    }

    private BaseAntChannel OpenChannel(ChannelConfiguration config)
    {
      // An open channel under the number is returned as is; a null reservation is replaced below.
      if (channels.TryGetValue(config.UserChannel, out var channel))
      {
        if (channel != null)
        {
          Log.Warn($"Channel already open {config.UserChannel}\n{channel.Config}");
          return channel;
        }
      }

      if (Debug)
      {
        Log.Debug($"Opening channel {config}");
      }

      // If the AntChannel constructor throws, nothing is stored and the reservation stays null.
      channel = new AntChannel(device, config);
      channel.ChannelResponseEvent += ChannelResponse;
      channels[config.UserChannel] = channel;
      return channel;
    }

    private void CloseAndDisposeChannel(int userChannel)
    {
      if (channels.TryGetValue(userChannel, out BaseAntChannel channel))
      {
        if (Debug)
        {
          Log.Debug($"Closing channel: {userChannel}");
        }

        // The entry is removed before disposal, so the number is free again even if Dispose
        // throws.
        channels.Remove(userChannel);
        if (channel != null)
        {
          channel.ChannelResponseEvent -= ChannelResponse;
          channel.Dispose();
        }
      }
    }

    private BaseAntChannel OpenBackgroundScanChannel(ChannelConfiguration config)
    {
      // An existing entry under the scan number is returned whatever its type, so a second scan
      // start does not reopen it.
      if (channels.TryGetValue(config.UserChannel, out BaseAntChannel channel))
      {
        return channel;
      }

      if (Debug)
      {
        Log.Debug("Opening background scan channel");
      }

      // The ScanChannel constructor opens the radio channel and throws if that fails; nothing is
      // stored then.
      channel = new ScanChannel(device, config);
      channel.ChannelResponseEvent += ScanChannelResponse;
      channels[config.UserChannel] = channel;
      if (Debug)
      {
        Log.Debug("Background scan opened");
      }
      return channel;
    }

    private void CloseBackgroundScan(byte userChannel)
    {
      if (channels.TryGetValue(userChannel, out BaseAntChannel channel))
      {
        if (Debug)
        {
          Log.Debug($"Closing background scan channel {userChannel}");
        }

        // The scan handler is detached here, because CloseAndDisposeChannel only detaches
        // ChannelResponse.
        channel.ChannelResponseEvent -= ScanChannelResponse;
        CloseAndDisposeChannel(userChannel);
      }
    }

    private void DeviceResponse(ANT_Response response)
    {
      // Device-level responses are only logged; none changes state or reaches a channel.
      var msgId = (ANT_ReferenceLibrary.ANTMessageID)response.responseID;
      if (Debug)
      {
        Log.Debug($"Device response: {msgId}, {response.messageContents.ToHexString()}");
      }
      switch (msgId)
      {
        case ANT_ReferenceLibrary.ANTMessageID.VERSION_0x3E:
          if (Debug)
          {
            Log.Debug($"VERSION: {new System.Text.ASCIIEncoding().GetString(response.messageContents)}");
          }
          break;
        case ANT_ReferenceLibrary.ANTMessageID.STARTUP_MESG_0x6F:
          if (Debug)
          {
            var resetCode = response.messageContents[0];
            Log.Debug($"RESET Complete, reason: {(StartupMessage)resetCode}");
          }
          break;
        case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
          switch (response.getMessageID())
          {
            case ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C:
              if (Debug && response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.CHANNEL_IN_WRONG_STATE_0x15)
              {
                Log.Debug("Channel is already closed");
              }
              break;
            case ANT_ReferenceLibrary.ANTMessageID.OPEN_CHANNEL_0x4B:
            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_ID_0x51:
            case ANT_ReferenceLibrary.ANTMessageID.SET_LP_SEARCH_TIMEOUT_0x63:
            case ANT_ReferenceLibrary.ANTMessageID.UNASSIGN_CHANNEL_0x41:
            case ANT_ReferenceLibrary.ANTMessageID.ASSIGN_CHANNEL_0x42:
            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_MESG_PERIOD_0x43:
            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_SEARCH_TIMEOUT_0x44:
            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_RADIO_FREQ_0x45:
            case ANT_ReferenceLibrary.ANTMessageID.NETWORK_KEY_0x46:
            case ANT_ReferenceLibrary.ANTMessageID.LIB_CONFIG_0x6E:
              if (Debug && (byte) response.getChannelEventCode() != 0)
              {
                Log.Debug($"Error {response.getChannelEventCode()} configuring {response.getMessageID()}");
              }
              break;
            case ANT_ReferenceLibrary.ANTMessageID.RX_EXT_MESGS_ENABLE_0x66:
              if (Debug)
              {
                if (response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.INVALID_MESSAGE_0x28)
                {
                  Log.Debug("Extended messages not supported in this ANT product");
                }
                else if ((byte) response.getChannelEventCode() != 0)
                {
                  Log.Debug($"Error {response.getChannelEventCode()} configuring {response.getMessageID()}");
                }
                else
                {
                  Log.Debug("Extended messages enabled");
                }
              }
              break;
            case ANT_ReferenceLibrary.ANTMessageID.REQUEST_0x4D:
              // Unlike the neighbouring cases, this log is not gated by Debug and depends only on
              // the logger level.
              if (response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.INVALID_MESSAGE_0x28)
              {
                Log.Debug("Requested message not supported in this ANT product");
              }
              break;
            default:
              if (Debug)
              {
                Log.Debug($"Unhandled response {response.getChannelEventCode()} to message {response.getMessageID()}");
              }
              break;
          }

          break;
      }
    }

    private void SerialErrorHandler(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
    {
      // Errors raised by any other ANT_Device instance are ignored.
      if (device != sender)
      {
        // not our device. skip.
        return;
      }

      // Handling moves to the UI thread through Caliburn.Micro, so DisposeDevice runs there and
      // not on the thread that raised the error.
      Execute.OnUIThreadAsync(() =>
      {
        Log.Warn($"ANT serial Error: {error}, critical: {isCritical}");
        switch (error)
        {
          // Only a lost connection acts: the device is dropped with NotReady, starting the timer
          // that retries Init every second until the stick returns.
          case ANT_Device.serialErrorCode.DeviceConnectionLost:
            DisposeDevice(false);
            break;
          default:
            break;
        }
      });
    }

    private void DeviceInfo()
    {
      var info = $"USB Device Description" +
                 $"   VID: 0x{device.getDeviceUSBVID():x}" +
                 $"   PID: 0x{device.getDeviceUSBPID():x}" +
                 $"   Product Description: {device.getDeviceUSBInfo().printProductDescription()}" +
                 $"   Serial String: {device.getDeviceUSBInfo().printSerialString()}";
      Log.Debug(info);
    }

    private void RequestVersion()
    {
      device.requestMessage(ANT_ReferenceLibrary.RequestMessageID.VERSION_0x3E);
    }

    private void RequestCapabilities()
    {
      var caps = device.getDeviceCapabilities(500);
      Log.Debug(caps.printCapabilities());
    }
  }
}
