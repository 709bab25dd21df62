/*
 * Asks for the results of one split index, sent as a single short.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
	public class SplitResultsRequestMesage : IMPNetSerializable
	{
		public short Index { get; set; }

		public void Serialize(NetDataWriter w, uint version)
		{
			w.Put(Index);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			Index = r.GetShort();
		}
	}

}
