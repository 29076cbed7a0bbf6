/*
 * The trip map: the route to draw, the pins with the ids the renderer matches, and the index of
 * the route point the bus has reached, where the drawn route changes colour.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace ObmeVio.Models
{
    public class CustomMap : Map
    {
        public List<Position> RouteCoordinates { get; set; } = new List<Position>();
        public List<CustomPin> CustomPins { get; set; }
        public int busOnRoadIndex { get; set; }
    }

    public class CustomPin : Pin
    {
        public string Id { get; set; }
        public string Url { get; set; }
    }
}
