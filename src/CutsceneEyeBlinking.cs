/*
 * Blinks a face now and then by driving two blend shapes. A small state machine goes None → Down →
 * Up → None: it waits about m_fBlinkInterval, closes the eyes over 0.2 s, then opens them over 0.2
 * s. After each blink the wait starts from a random value between -1 and 1 instead of 0. With the
 * default interval of 4 s, the gap between blinks is therefore 3 to 5 s.
 */
using UnityEngine;

public class CutsceneEyeBlinking : MonoBehaviour
{
    public enum EyeBlink
    {
        Down,
        Up,

        None
    }



    [SerializeField] SkinnedMeshRenderer m_smrBlendShapes;
    [SerializeField] float m_fBlinkInterval = 4.0f;

    [SerializeField] string m_sLeftEyeBlinkName = "Eye_Blink_L";
    [SerializeField] string m_sRightEyeBlinkName = "Eye_Blink_R";

    /// <summary>
    /// Blend-shape indices are looked up by name in PrepareBlendshapes; Unity returns -1 for a name
    /// the mesh lacks.
    /// </summary>
    int m_iIndexEyeBlinkL;
    int m_iIndexEyeBlinkR;

    EyeBlink m_iEyeBlink = EyeBlink.None;
    float m_fEyeBlinkTimer = 0;
    float m_fBlinkFade = 0;

    void Start()
    {
        PrepareBlendshapes();
    }

    void Update()
    {
        UpdateEyeBlinking();
    }

    public void PrepareBlendshapes()
    {
        // Without a renderer the indices keep their default of 0.
        if(m_smrBlendShapes == null)
            return;

        m_iIndexEyeBlinkL = m_smrBlendShapes.sharedMesh.GetBlendShapeIndex(m_sLeftEyeBlinkName);
        m_iIndexEyeBlinkR = m_smrBlendShapes.sharedMesh.GetBlendShapeIndex(m_sRightEyeBlinkName);
    }

    void UpdateEyeBlinking()
    {
        switch(m_iEyeBlink)
        {
            case EyeBlink.None:
            {
                m_fEyeBlinkTimer += Time.deltaTime;
                if(m_fEyeBlinkTimer >= m_fBlinkInterval)
                {
                    m_iEyeBlink = EyeBlink.Down;

                    // prepare next based on current rand()
                    m_fEyeBlinkTimer = UnityEngine.Random.Range(-1.0f, 1.0f);
                }
            }
            break;
            case EyeBlink.Down:
            {
                // The fade grows at 5 per second, so the eyes close in 0.2 s; it is clamped at 1
                // before the state switches to Up.
                m_fBlinkFade += Time.deltaTime * 5.0f;
                if(m_fBlinkFade >= 1.0f)
                {
                    m_fBlinkFade = 1.0f;
                    m_iEyeBlink = EyeBlink.Up;
                }

                // Blend-shape weights run from 0 to 100, so a fade of 0.5 gives a weight of 50.
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkL, m_fBlinkFade*100.0f);
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkR, m_fBlinkFade*100.0f);
            }
            break;
            case EyeBlink.Up:
            {
                m_fBlinkFade -= Time.deltaTime * 5.0f;
                // Opening mirrors closing, clamped at 0, and then the wait begins again.
                if(m_fBlinkFade <= 0)
                {
                    m_fBlinkFade = 0;
                    m_iEyeBlink = EyeBlink.None;
                }

                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkL, m_fBlinkFade * 100.0f);
                m_smrBlendShapes.SetBlendShapeWeight(m_iIndexEyeBlinkR, m_fBlinkFade * 100.0f);
            }
            break;
        }
    }
};
