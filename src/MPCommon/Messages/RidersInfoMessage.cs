/*
 * A poolable list of rider profiles. Recycle empties it for reuse, and serialization hands the
 * list to the version-aware collection helpers.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class RidersInfoMessage : IMPNetSerializable, IRecyclable
	{
		public List<RiderInfo> Riders { get; } = new List<RiderInfo>();

		public void Recycle()
		{
			Riders.Clear();
		}

		public void Serialize(NetDataWriter w, uint version)
		{
			w.PutCollection(version, Riders);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			r.GetCollection(version, Riders);
		}
	}
}
