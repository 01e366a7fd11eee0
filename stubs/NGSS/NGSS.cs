// Stand-in for the NGSS soft shadows package: its directional light component and the frustum shadows on the
// camera. Shadows are not rendered; the components hold their settings.
using UnityEngine;

public class NGSS_Directional : MonoBehaviour
{
	public enum ShadowMapResolution { UseQualitySettings = 256, e1024 = 1024, e2048 = 2048, e4096 = 4096, e8192 = 8192 }

	public ShadowMapResolution NGSS_SHADOWS_RESOLUTION = ShadowMapResolution.UseQualitySettings;
	public bool NGSS_CASCADES_BLENDING = true;
	public float NGSS_SHADOWS_SOFTNESS = 1f;
}

public class NGSS_FrustumShadows : MonoBehaviour
{
	public Light mainShadowsLight;
}
