/*
 * An admin command request whose wire form is a single string, read back with a 10 * 1024 length
 * limit.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages.Admin
{
	public class AdminMessageRequest : IMPNetSerializable
	{
		public string Cmd { get; set; }

		public void Serialize(NetDataWriter w, uint version)
		{
			w.Put(Cmd);
		}

		public void Deserialize(NetDataReader r, uint version)
		{
			Cmd = r.GetString(10 * 1024);
		}
	}
}
