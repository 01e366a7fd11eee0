/*
 * Drives the seasonal look of one material. Start reads the current values of the properties used
 * by the selected mode. Apply writes curve and gradient values for a year fraction. OnRestore
 * writes the stored values back. Writes go to the referenced material itself, so every renderer
 * sharing it changes too.
 */
using UnityEngine;

public class SeasonPlantSetup : MonoBehaviour
{
    public enum Mode
    {
        LeafnessAndFlowerness = 0,
        AlphaCutoff,
        SpriteDiffuseTint,
        AlphaCutoffAndTint
    };

    /// <summary>
    /// Selects which properties Start, Apply and OnRestore touch. It must stay the same from Start
    /// to OnRestore, because originals are stored only for the mode active in Start.
    /// </summary>
    [SerializeField]
    public Mode m_iMode;

    // Targeted material
    [SerializeField] Material m_Material;

    /// <summary>
    /// Curves are keyed on months: Apply evaluates them at fYearNormalized * 12, so a year fraction
    /// of 0.25 reads the curve at 3.
    /// </summary>
    [SerializeField] AnimationCurve m_cLeafness;
    [SerializeField] AnimationCurve m_cFlowerness;
    /// <summary>
    /// Gradients take the year fraction directly, from 0 to 1.
    /// </summary>
    [SerializeField] Gradient m_LeafColor1;
    [SerializeField] Gradient m_LeafColor2;
    [SerializeField] Gradient m_FlowerColor1;
    [SerializeField] Gradient m_FlowerColor2;

    [SerializeField] AnimationCurve m_cAlphaCutoff;

    /// <summary>
    /// These defaults are what OnRestore writes if it runs before Start. In the cutoff modes
    /// m_fOriginalLeafness holds _Cutoff, and in the tint modes m_cOriginalLeafColor1 holds _Color.
    /// </summary>
    float m_fOriginalLeafness = 1f;
    float m_fOriginalFlowerness = 1f;
    Color m_cOriginalLeafColor1 = Color.white;
    Color m_cOriginalLeafColor2 = Color.white;
    Color m_cOriginalFlowerColor1 = Color.white;
    Color m_cOriginalFlowerColor2 = Color.white;

    /// <summary>
    /// Called by the system
    /// </summary>
    private void Start()
    {
        // Store original values
        if (m_iMode == Mode.LeafnessAndFlowerness)
        {
            m_fOriginalLeafness = m_Material.GetFloat("_Leafness");
            m_fOriginalFlowerness = m_Material.GetFloat("_Flowerness");
            m_cOriginalLeafColor1 = m_Material.GetColor("_LeafColor1");
            m_cOriginalLeafColor2 = m_Material.GetColor("_LeafColor2");
            m_cOriginalFlowerColor1 = m_Material.GetColor("_FlowerColor1");
            m_cOriginalFlowerColor2 = m_Material.GetColor("_FlowerColor2");
        }
        else if(m_iMode == Mode.SpriteDiffuseTint)
        {
            m_cOriginalLeafColor1 = m_Material.GetColor("_Color");
        }
        else if (m_iMode == Mode.AlphaCutoffAndTint)
        {
            m_cOriginalLeafColor1 = m_Material.GetColor("_Color");
            m_fOriginalLeafness = m_Material.GetFloat("_Cutoff");
        }
        else
        {
            // The only mode that reaches this branch is AlphaCutoff, which reads just _Cutoff.
            m_fOriginalLeafness = m_Material.GetFloat("_Cutoff");
        }
    }

    /// <summary>
    /// Called by external system
    /// </summary>
    /// <param name="fYearNormalized"></param>
    public void Apply(float fYearNormalized)
    {
        if (m_iMode == Mode.LeafnessAndFlowerness)
        {
            // For example, fYearNormalized 0.5 evaluates the leafness and flowerness curves at 6,
            // while the colors below come from gradient position 0.5.
            m_Material.SetFloat("_Leafness", m_cLeafness.Evaluate(fYearNormalized * 12f));
            m_Material.SetFloat("_Flowerness", m_cFlowerness.Evaluate(fYearNormalized * 12f));
            m_Material.SetColor("_LeafColor1", m_LeafColor1.Evaluate(fYearNormalized));
            m_Material.SetColor("_LeafColor2", m_LeafColor2.Evaluate(fYearNormalized));
            m_Material.SetColor("_FlowerColor1", m_FlowerColor1.Evaluate(fYearNormalized));
            m_Material.SetColor("_FlowerColor2", m_FlowerColor2.Evaluate(fYearNormalized));
        }
        else if (m_iMode == Mode.SpriteDiffuseTint)
        {
            m_Material.SetColor("_Color", m_LeafColor1.Evaluate(fYearNormalized));
        }
        else if (m_iMode == Mode.AlphaCutoffAndTint)
        {
            m_Material.SetColor("_Color", m_LeafColor1.Evaluate(fYearNormalized));
            // The tint follows the gradient over the year fraction, while the cutoff follows the
            // month-keyed curve.
            m_Material.SetFloat("_Cutoff", m_cAlphaCutoff.Evaluate(fYearNormalized * 12f));
        }
        else
        {
            m_Material.SetFloat("_Cutoff", m_cAlphaCutoff.Evaluate(fYearNormalized * 12f));
        }
    }

    /// <summary>
    /// Called by external system
    /// </summary>
    public void OnRestore()
    {
        // Restore originals
        if (m_iMode == Mode.LeafnessAndFlowerness)
        {
            m_Material.SetFloat("_Leafness", m_fOriginalLeafness);
            m_Material.SetFloat("_Flowerness", m_fOriginalFlowerness);
            m_Material.SetColor("_LeafColor1", m_cOriginalLeafColor1);
            m_Material.SetColor("_LeafColor2", m_cOriginalLeafColor2);
            m_Material.SetColor("_FlowerColor1", m_cOriginalFlowerColor1);
            m_Material.SetColor("_FlowerColor2", m_cOriginalFlowerColor2);
        }
        else if (m_iMode == Mode.SpriteDiffuseTint)
        {
            m_Material.SetColor("_Color", m_cOriginalLeafColor1);
        }
        else if (m_iMode == Mode.AlphaCutoffAndTint)
        {
            m_Material.SetColor("_Color", m_cOriginalLeafColor1);
            m_Material.SetFloat("_Cutoff", m_fOriginalLeafness);
        }
        else
        {
            m_Material.SetFloat("_Cutoff", m_fOriginalLeafness);
        }
    }
}
