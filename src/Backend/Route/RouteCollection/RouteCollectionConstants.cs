/*
 * String names for the four route collections, each spelled the same as its RouteCollectionType
 * member.
 */
namespace Sydenor.Backend.Route.RouteCollection
{
	public static class RouteCollectionConstants
	{
		public const string FavoritesName = "Favorites";
		public const string DownloadedName = "Downloaded";
		public const string UnfinishedName = "Unfinished";
		public const string ChallengeName = "Challenge";
	}
}
