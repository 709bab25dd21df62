/*
 * Video direction mode Front as zero, AutoPanorama or Rear.
 */
namespace Sydenor.UI.Training
{
    public enum VideoControlMode
    {
        Front,
        AutoPanorama,
        Rear
    }
}
