/*
 * A versioned answer form whose data is returned as an untyped object.
 */
namespace Sydenor.Backend.Onboarding
{
    public interface ISegmentationAnswersForm
    {
        int Version { get; }
        
        object GetData();
    }
}
