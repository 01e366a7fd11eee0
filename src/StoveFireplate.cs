/*
 * Controls one hot slot's burner setting: an index from 0 up to the ring count selects an
 * efficiency multiplier that is written into the sibling CraftingSlot. An animator blend eases
 * toward that setting every frame.
 */
using UnityEngine;

public class StoveFireplate : MonoBehaviour
{
    [SerializeField] private GameObject[] m_Rings;
    private Animator m_acRingAnimator;


    private int _blendFloatAnimator = Animator.StringToHash("Blend");


    private float m_fTargetAnimBlend;
    private float m_fAnimBlend;

    /// <summary>
    /// Multiplier for each setting index, from 0.5 at index 0 up to 2.5 at index 4.
    /// </summary>
    private static float[] ms_fEffMuls = new float[] { 0.5f, 1f, 1.5f, 2f, 2.5f };

    private int m_iCurrentRadius;


    private CraftingSlot m_CS;

    private void Awake()
    {
        m_CS = GetComponent<CraftingSlot>();
        m_acRingAnimator = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        // Lerping at twice the smoothed frame time eases the blend toward its target instead of
        // jumping to it.
        m_fAnimBlend = Mathf.Lerp(m_fAnimBlend, m_fTargetAnimBlend, Time.smoothDeltaTime * 2f);
        m_acRingAnimator.SetFloat(_blendFloatAnimator, m_fAnimBlend);
    }

    public void SetRadius(int iRingsOpen)
    {
        // Clamped to 0..ring count, the same bounds that IncreaseRadius and DecreaseRadius
        // enforce.
        m_iCurrentRadius = Mathf.Clamp(iRingsOpen, 0, m_Rings.Length);
        Refresh();
    }

    public void IncreaseRadius()
    {
        m_iCurrentRadius++;

        if (m_iCurrentRadius > m_Rings.Length)
        {
            m_iCurrentRadius = m_Rings.Length;
        }

        Refresh();
    }

    public void DecreaseRadius()
    {
        m_iCurrentRadius--;

        if (m_iCurrentRadius < 0)
        {
            m_iCurrentRadius = 0;
        }

        Refresh();
    }

    public void Refresh()
    {
        // The stations divide the overcook time by this efficiency, so a higher setting shortens
        // the overcook limit.
        m_CS.Efficiency = GetEfficiencyMul();
        // Target blend is the setting divided by 4: setting 2 gives 0.5 and setting 4 gives 1.
        m_fTargetAnimBlend = m_iCurrentRadius / (ms_fEffMuls.Length - 1f);
    }

    public float GetEfficiencyMul()
    {
        return ms_fEffMuls[m_iCurrentRadius];
    }

    public int CurrentSetting
    {
        get
        {
            return m_iCurrentRadius;
        }
    }
}
