// Stand-in for the app's servers: (to be written).
using Microsoft.AspNetCore.Builder;

namespace AppServer
{
    public static class Activities
    {
        public static void Map(WebApplication app, ServerState state)
        {
        }
    }
}
