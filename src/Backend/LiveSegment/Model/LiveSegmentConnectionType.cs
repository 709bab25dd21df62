/*
 * Live segment connection level; its explicit numbers keep each value stable.
 */
namespace Sydenor.Backend.LiveSegment.Model
{
    public enum LiveSegmentConnectionType
    {
        None = 0, 
        Error = 1, 
        Common = 2,  
        Premium = 3
    }
}
