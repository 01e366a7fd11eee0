/// <summary>
/// Holds one randomized shape variant for a crop plant: a pair of horizontal axes for the bottom
/// edges and a pair for the top edges of crossed quads, plus an up vector. The constructor turns
/// each horizontal axis about world Y by the given angle plus its own random offset, then scales
/// every vector by its own random factor.
/// </summary>
public class CropMeshData
{
    public UnityEngine.Vector3 m_vBottomRight = UnityEngine.Vector3.right;
    public UnityEngine.Vector3 m_vBottomForward = UnityEngine.Vector3.forward;
    public UnityEngine.Vector3 m_vTopRight = UnityEngine.Vector3.right;
    public UnityEngine.Vector3 m_vTopForward = UnityEngine.Vector3.forward;
    public UnityEngine.Vector3 m_vUp = UnityEngine.Vector3.up;

    public CropMeshData(CropData cd, float fRotYAngle)
    {
        // Each horizontal axis deviates at most 20 degrees from fRotYAngle, and every vector, up
        // included, is scaled by 0.70 to 1.30, so a unit axis ends between 0.7 and 1.3 long.
        float fAngleRange = 20.0f;
        float fMin = 0.70f;
        float fMax = 1.30f;
        m_vBottomRight = UnityEngine.Quaternion.AngleAxis(fRotYAngle + UnityEngine.Random.Range(-fAngleRange, fAngleRange), UnityEngine.Vector3.up) * 
            UnityEngine.Vector3.right;
        m_vTopRight = UnityEngine.Quaternion.AngleAxis(fRotYAngle + UnityEngine.Random.Range(-fAngleRange, fAngleRange), UnityEngine.Vector3.up) * 
            UnityEngine.Vector3.right;
        m_vBottomForward = UnityEngine.Quaternion.AngleAxis(fRotYAngle + UnityEngine.Random.Range(-fAngleRange, fAngleRange), UnityEngine.Vector3.up) * 
            UnityEngine.Vector3.forward;
        m_vTopForward = UnityEngine.Quaternion.AngleAxis(fRotYAngle + UnityEngine.Random.Range(-fAngleRange, fAngleRange), UnityEngine.Vector3.up) * 
            UnityEngine.Vector3.forward;
        m_vBottomRight *= UnityEngine.Random.Range(fMin, fMax);
        m_vTopRight *= UnityEngine.Random.Range(fMin, fMax);
        m_vBottomForward *= UnityEngine.Random.Range(fMin, fMax);
        m_vTopForward *= UnityEngine.Random.Range(fMin, fMax);
        m_vUp *= UnityEngine.Random.Range(fMin, fMax);
    }
}
