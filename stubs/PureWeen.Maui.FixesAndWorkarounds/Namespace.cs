// Stand-in for the PureWeen.Maui.FixesAndWorkarounds package: the app only imports this namespace.
namespace PureWeen.Maui.FixesAndWorkarounds
{
    internal static class Namespace
    {
    }
}
