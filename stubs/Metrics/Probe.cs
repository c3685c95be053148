// Stand-in for the maker's usage ping (Metrics.Probe), a service that can't be had here:
// Ping() sends nothing and lets the start go on.
namespace Metrics
{
    internal static class Probe
    {
        public static void Ping()
        {
        }
    }
}
