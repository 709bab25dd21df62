using System;
using System.Linq;

namespace Sydenor.Backend.Device
{
	public abstract class BaseParams : IEquatable<BaseParams>
	{
		/// <summary>
		/// Deserialize byte array to ByteData
		/// </summary>
		/// <exception cref="ArgumentException">in case the deserialized data does not match expected results</exception>
		/// <param name="data">Serialized data, result of <see cref="ByteData"/></param>
		/// <param name="requiredSize">Number of bytes the <paramref name="data"/> must contain</param>
		protected BaseParams(byte[] data, int requiredSize)
		{
			CheckAndSetByteData(data, requiredSize);
		}

		protected BaseParams()
		{
		}

		public byte[] ByteData
		{
			// The bytes are generated once and cached. Later changes to the subclass state are not
			// reflected.
			get => byteData ?? (byteData = GenerateBytes());
			private set => byteData = value;
		}

		protected abstract byte[] GenerateBytes();

		/// <summary>
		/// The value rounded and held to 0-255, for a one-byte field.
		/// </summary>
		protected static byte ToByte(double value) => (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value)));

		private byte[] byteData;

		public bool Equals(BaseParams other)
		{
			// Two params are equal only when they have the exact same runtime type and byte
			// content. A null other returns false.
			return GetType() == other?.GetType() && other.ByteData.SequenceEqual(ByteData);
		}

		public override bool Equals(object other)
		{
			return Equals(other as BaseParams);
		}

		public static bool operator ==(BaseParams p1, BaseParams p2)
		{
			// The checks cast to object so they do not call this operator again and recurse
			// forever.
			if (ReferenceEquals(p1, p2))
				return true;
			else
				return (object)p1 != null && (object)p2 != null && p1.Equals(p2);
		}

		public static bool operator !=(BaseParams p1, BaseParams p2)
		{
			return !(p1 == p2);
		}

		private void CheckAndSetByteData(byte[] data, int requiredSize)
		{
			// A null array or a wrong length is rejected before the data is stored.
			if (data == null || data.Length != requiredSize)
				throw new ArgumentException($"{nameof(data)} must be {requiredSize} bytes long");
			ByteData = data;
		}
	}
}
