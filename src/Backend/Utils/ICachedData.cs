/*
 * One method that clears cached data.
 */
namespace Sydenor.Backend.Utils
{
    public interface ICachedData
    {
        public void ClearCachedData();
    }
}
