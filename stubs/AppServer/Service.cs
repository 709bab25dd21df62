// Stand-in for the app's servers: (to be written).
using Microsoft.AspNetCore.Builder;

namespace AppServer
{
    public static class Service
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
