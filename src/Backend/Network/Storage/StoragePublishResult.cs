/*
 * Plain mutable holder pairing an MD5 hash string with a remote file path.
 */
namespace Sydenor.Backend.Network.Storage
{
    public class StoragePublishResult
    {
        public string Md5Hash { get; set; }
        public string RemoteFilePath { get; set; }
    }
}
