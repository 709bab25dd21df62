/*
 * Training view None, the zero default, Map or Video.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingViewMode
    {
        None,
        Map,
        Video
    }
}
