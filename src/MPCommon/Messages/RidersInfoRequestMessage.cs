/*
 * Requests riders by Id, sent as an int count followed by that many int Ids. A null list is
 * written as a count of zero.
 */
using System;
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class RidersInfoRequestMessage : IMPNetSerializable, IRecyclable
	{
		public List<int> RiderIds { get; set; }

		public bool HasRiderIds => RiderIds != null && RiderIds.Count > 0;

		public void Recycle()
		{
			if (HasRiderIds) RiderIds.Clear();
		}

		public void AddRiderId(int id)
		{
			if (RiderIds == null)
				RiderIds = new List<int>();

			RiderIds.Add(id);
		}

		public void Serialize(NetDataWriter w, uint version)
		{
			var count = RiderIds?.Count ?? 0;
			w.Put(count);
			if (count > 0)
			{
				foreach (var id in RiderIds)
					w.Put(id);
			}
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			var count = r.GetInt();
			// With a count of zero or less, the existing list is left as it is.
			if (count > 0)
			{
				if (RiderIds == null)
				{
					// The initial capacity is capped by how many ints the remaining bytes can
					// hold, so a large count does not preallocate beyond the payload.
					RiderIds = new List<int>(Math.Min(count, r.AvailableBytes / sizeof(int)));
				}
				else
				{
					RiderIds.Clear();
				}

				for (var i = 0; i < count; ++i)
				{
					RiderIds.Add(r.GetInt());
				}
			}
		}
	}
}
