/*
 * A poolable batch of per-rider runtime records. Recycle clears it, and the records are written
 * and read through the version-aware collection helpers.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class RidersRuntimeDataMessage : IMPNetSerializable, IRecyclable
	{
		public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();

		public void Recycle()
		{
			RidersData.Clear();
		}

		public void Serialize(NetDataWriter w, uint version)
		{
			w.PutCollection(version, RidersData);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			r.GetCollection(version, RidersData);
		}
	}
}
