/*
 * Carries the results for one split index, each result pairing a rider id with a time. The message
 * writes the short index before the result collection.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class SplitResult : IMPNetSerializable
	{
		public int RiderId { get; set; }
		public uint Time { get; set; }

		public void Serialize(NetDataWriter w, uint version)
		{
			w.Put(RiderId);
			w.Put(Time);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			RiderId = r.GetInt();
			Time = r.GetUInt();
		}
	}

	public class SplitResultsMessage : IMPNetSerializable, IRecyclable
	{
		/// <summary>
		/// Cleared by Recycle; AddResult and AddResultRange append without checking for duplicate
		/// riders.
		/// </summary>
		public List<SplitResult> Results { get; } = new List<SplitResult>();
		public short Index { get; set; }

		public bool IsEmpty => Results.Count <= 0;

		public void Recycle()
		{
			Results.Clear();
		}

		public void AddResult(SplitResult result)
		{
			Results.Add(result);
		}

		public void AddResultRange(IEnumerable<SplitResult> results)
		{
			Results.AddRange(results);
		}

		public void Serialize(NetDataWriter w, uint version)
		{
			// Index goes on the wire ahead of the results, and Deserialize reads them in the same
			// order.
			w.Put(Index);
			w.PutCollection(version, Results);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			Index = r.GetShort();
			r.GetCollection(version, Results);
		}
	}

}
