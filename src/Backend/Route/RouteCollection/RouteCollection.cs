/*
 * A named route group with image and icon. RoutesCount reads 0 when Routes is null instead of
 * throwing.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.RouteCollection
{
    public class RouteCollection
    {
        public string Name { get; set; }
        public string ImageURL { get; set; }
        public string Icon { get; set; }
        
        public int RoutesCount => Routes?.Count ?? 0;

        public List<RouteInfoData> Routes { get; set; }
    }
}
