/*
 * Holds the route data file name and the route guidance, both taken from Globals.
 */
using Android.Content;
using PelreTo.Classes;

namespace PelreTo
{
    public class FixedRouteLoader
    {
        public string FixedRouteFileName = Globals.FixedRouteDataFile;
        FixedRoute.Guidance _FixedRoute = Globals.FixedRoute;
    }

}
