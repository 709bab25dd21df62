/*
 * Where published media belongs: a training activity or a training session.
 */
namespace Sydenor.Backend.Network.Storage
{
    public enum StorageDestinationType
    {
	    TrainingActivityMedia,
	    TrainingSessionMedia
    }
}
