// Stand-ins for two namespaces that Garage names in a using and calls nothing of: UnityEngine.UI (the engine's
// GUI package) and FronkonGames (an effects package). A namespace exists for another assembly only through a
// type in it, so each holds one empty internal class.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker { }
}

namespace FronkonGames
{
    internal static class NamespaceMarker { }
}
