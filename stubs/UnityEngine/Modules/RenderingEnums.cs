// Stand-in for the Unity engine: the enums of UnityEngine.Rendering that renderers and cameras hold.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }

    public enum LightProbeUsage
    {
        BlendProbes = 1,
    }
}

namespace UnityEngine
{
}
