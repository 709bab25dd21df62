using System;
using JetBrains.Annotations;
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
  /// <summary>
  /// Ant's main heart rate page is served in different variants, depending on page it can contain different data sets,
  /// but sets defined here should be always present.
  /// </summary>
  public abstract class BaseHeartRatePageValue : BasePageValue
  {
    /// <summary>
    /// A zero heart-rate byte is treated as invalid and leaves HeartRate null.
    /// </summary>
    private const byte InvalidHeartRate = 0;
    /// <summary>
    /// Page tyoe
    /// </summary>
    public HeartRatePage Page { get; }

    /// <summary>
    /// Page change toggle value
    /// </summary>
    [PublicAPI]
    public bool PageChangeToggle { get; }

    /// <summary>
    /// Heart beat event time in 2^-10 seconds should be device reported
    /// </summary>
    [PublicAPI]
    public double LastBeat { get; }

    /// <summary>
    /// Number of heart beats recorded from an arbitrary device-specific start time
    /// </summary>
    [PublicAPI]
    public byte BeatCount { get; }

    /// <summary>
    /// Current heart rate, null if not valid
    /// </summary>
    [PublicAPI]
    public byte? HeartRate { get; }

    public BaseHeartRatePageValue([NotNull] byte[] data) : base(AntDeviceType.HeartRate, data)
    {
      (Page, PageChangeToggle) = ParseByte0();
      // Bytes 4–5 are the last beat time in 1/1024 s; 2048 gives 2.0 s. It wraps with the 16-bit
      // counter, so differences need rollover handling.
      LastBeat = BitConvertHelper.ToUInt16(data, 4) / 1024d;
      // Beat count wraps at 256.
      BeatCount = data[6];
      if (data[7] != InvalidHeartRate)
      {
        HeartRate = data[7];
      }
    }

    public override Commands.CommandResponseCode ToDeviceCommandResponseCode()
    {
      return Commands.CommandResponseCode.Success;
    }

    protected void CheckPage(HeartRatePage page)
    {
      if (Page != page)
      {
        // Keeps a page-specific reader from silently decoding another page's bytes.
        throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
      }
    }

    private (HeartRatePage Page, bool PageChangeToggle) ParseByte0()
    {
      // Bit 7 of byte 0 is the page-change toggle and bits 0–6 are the page number; 0x87 gives
      // page 7 with toggle set.
      return (ParsePageType(RawData[0]), ParsePageChangeToggle(RawData[0]));
    }

    public static HeartRatePage ParsePageType(byte b)
    {
      return (HeartRatePage)(byte)(b & 0b01111111);
    }

    public static bool ParsePageChangeToggle(byte b)
    {
      return ((b & 0b10000000) > 0);
    }
  }

  /// <summary>
  /// The common page contains only common values
  /// which are data fields 2-7 as defined in Footpod Heart Rate part 2.
  /// This Page will be sent in regular intervals, unless we support more than 1 page:
  /// <see cref="HeartRatePage.Invalid"/>
  /// </summary>
  public class CommonHeartRatePage : BaseHeartRatePageValue
  {
    public CommonHeartRatePage([NotNull] byte[] data) : base(data)
    {
    }
  }

  /// <summary>
  /// Optional battery page.
  /// If device sends this page it MUST be supported. Otherwise device is treated as not supporting battery info.
  /// </summary>
  public class HeartRateBatteryPageValue: BaseHeartRatePageValue
  {
    /// <summary>
    /// Information about devices battery status
    /// This property can be null if invalid value sent as Battery Indicator
    /// </summary>
    [PublicAPI]
    public BatteryStatus BatteryStatus { get; }

    public HeartRateBatteryPageValue([NotNull] byte[] data) : base(data)
    {
      CheckPage(HeartRatePage.BatteryStatus0X07);
      BatteryStatus = new BatteryStatus(data[1], data[2], data[3]);
    }
  }

  /// <summary>
  /// Cumulative operating time is valid in this version of the profile. Potential pages for the above
  /// modified 0x44 common pages are:
  /// </summary>
  public class HeartRateCumulativePageValue: BaseHeartRatePageValue
  {
    public uint CumulativeOperatingTime { get; }

    public HeartRateCumulativePageValue(byte[] data) : base(data)
    {
      CheckPage(HeartRatePage.CumulativeOperatingTime0X01);
      // Bytes 1–3 hold a 24-bit count in 2-second units; 1000 means 2000 s.
      CumulativeOperatingTime = BitConvertHelper.ToUInt24(data, 1) * 2;
    }
  }
}
