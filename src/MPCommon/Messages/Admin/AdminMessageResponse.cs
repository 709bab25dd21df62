/*
 * An admin command reply carried as a string array, written and read with the LiteNetLib array
 * helpers.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages.Admin
{
	public class AdminMessageResponse : IMPNetSerializable
	{
		public string[] Response { get; set; }

		public void Serialize(NetDataWriter w, uint version)
		{
			w.PutArray(Response);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			Response = r.GetStringArray();
		}
	}
}
