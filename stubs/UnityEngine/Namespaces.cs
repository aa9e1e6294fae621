// Stand-in for the UnityEngine.Serialization, UnityEngine.Profiling and UnityEngine.Assertions
// namespaces: src only names them in a using, so one placeholder type in each makes them exist.
namespace UnityEngine.Serialization
{
    internal static class Placeholder { }
}

namespace UnityEngine.Profiling
{
    internal static class Placeholder { }
}

namespace UnityEngine.Assertions
{
    internal static class Placeholder { }
}
