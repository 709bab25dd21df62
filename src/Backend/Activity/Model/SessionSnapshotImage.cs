/*
 * Session snapshot image with session id and duration. The Texture2D constructor encodes JPG,
 * unlike the PNG used for share images.
 */
namespace Sydenor.Backend.Activity.Model
{
    public class SessionSnapshotImage : ImageBase
    {
        public string SessionId { get; set; }
        public double Duration { get; set; }

        public SessionSnapshotImage(string name, byte[] imageData, string sessionId, double duration) : base(name, imageData)
        {
            SessionId = sessionId;
            Duration = duration;
        }

        public SessionSnapshotImage(string name, UnityEngine.Texture2D imageData, string sessionId, double duration)
            : this(name, imageData.EncodeToJPG(), sessionId, duration)
        {
        }
    }
}
