/*
 * Holds per-rider live telemetry in a compact fixed layout. Speed, power and cadence are stored as
 * ushort or byte fields, and float properties convert to and from them through MPConvert.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class RiderRuntimeData : IMPNetSerializable
	{
		/// <summary>
		/// The serialized size is int 4 + uint 4 + status byte 1 + float 4 + two ushorts 4 +
		/// cadence byte 1 = 18 bytes.
		/// </summary>
		public const int MaxSerializedSize = 18;

		public int Id { get; set; }
		public uint Time { get; set; }
		public RiderStatus Status { get; set; }
		public float Distance { get; set; }

		public ushort SpeedInner { get; set; }
		public float Speed
		{
			// Speed is stored scaled by ten: it is multiplied by ten before conversion on write
			// and divided by ten on read.
			get => MPConvert.UShortToFloat(SpeedInner) / 10.0f;
			set => SpeedInner = MPConvert.FloatToUShort(value * 10.0f);
		}

		public ushort PowerInner { get; set; }
		public float Power
		{
			get => MPConvert.UShortToFloat(PowerInner);
			set => PowerInner = MPConvert.FloatToUShort(value);
		}

		public float Cadence
		{
			get => MPConvert.ByteToFloat(CadenceInner);
			set => CadenceInner = MPConvert.FloatToByte(value);
		}
		public byte CadenceInner { get; set; }

		/// <summary>
		/// This tests the values as read back from their stored forms, so Power and Speed are
		/// checked after conversion.
		/// </summary>
		public bool HasValidData => IsFinite(Power) && IsFinite(Speed) && IsFinite(Distance);

		public virtual void Serialize(NetDataWriter w, uint version)
		{
			w.Put(Id);
			w.Put(Time);
			w.Put((byte)Status);
			w.Put(Distance);
			w.Put(SpeedInner);
			w.Put(PowerInner);
			w.Put(CadenceInner);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			Id = r.GetInt();
			Time = r.GetUInt();
			Status = (RiderStatus)r.GetByte();
			Distance = r.GetFloat();
			SpeedInner = r.GetUShort();
			PowerInner = r.GetUShort();
			CadenceInner = r.GetByte();
		}

		private static bool IsFinite(float f)
		{
			return !(float.IsInfinity(f) || float.IsNaN(f));
		}
	}
}
