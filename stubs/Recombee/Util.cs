// Stand-in for Recombee.ApiClient.Util: the regions a database can live in.
namespace Recombee.ApiClient.Util
{
    public enum Region
    {
        EuWest
    }
}
