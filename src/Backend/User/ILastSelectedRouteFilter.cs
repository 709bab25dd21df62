/*
 * Tries to reapply the last route filter, reporting success as bool.
 */
namespace Sydenor.Backend.User
{
	public interface ILastSelectedRouteFilter
	{
		bool TryApplyLastSelectedFilter();
	}
}
