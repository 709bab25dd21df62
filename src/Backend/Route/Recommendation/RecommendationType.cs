/*
 * Lists the kinds of route recommendation, with Unknown as default zero.
 */
namespace Sydenor.Backend.Route.Recommendation
{
    public enum RecommendationType
    {
        Unknown,
        Online,
        Friend,
        Featured,
        Challenge
    }
}
