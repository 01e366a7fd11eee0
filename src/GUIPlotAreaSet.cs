/*
 * Marks one plot area with four capability icons and an idle-farm product icon. Init stores the
 * PlotArea, shows icons by what is available and places the marker. Refresh, which needs Init
 * first, colors and shows the icons by what is unlocked. Electricity takes the disabled color when
 * cut off for late payments, and the product icon shows the current idle-farm product's sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPlotAreaSet : MonoBehaviour
{
    [SerializeField]
    private Image m_Forestry;
    [SerializeField]
    private Image m_Farming;
    [SerializeField]
    private Image m_Building;
    [SerializeField]
    private Image m_Electricity;
    [SerializeField]
    private Image _productIcon;

    [SerializeField]
    private Color m_cGoodColor = Color.green;
    [SerializeField]
    private Color m_cBadColor = Color.red;
    /// <summary>
    /// Used only for electricity when it is cut off. Its default equals m_cBadColor, so the two
    /// differ only if set in the inspector.
    /// </summary>
    [SerializeField]
    private Color m_cDisabledColor = Color.red;

    private PlotArea m_PlotArea;

    public void Init(PlotArea pa, Vector2 vAnchoredPos)
    {
        m_PlotArea = pa;
        m_Forestry.gameObject.SetActive(pa.ForestryAvailable);
        m_Farming.gameObject.SetActive(pa.FarmingAvailable);
        m_Building.gameObject.SetActive(pa.BuildingAvailable);
        m_Electricity.gameObject.SetActive(pa.ElectricityAvailable);

        GetComponent<RectTransform>().anchoredPosition = vAnchoredPos;
    }

    public void Refresh()
    {
        // Colors come first; the visibility calls below then follow unlock state, replacing what
        // Init set from availability.
        m_Forestry.color = m_PlotArea.ForestryUnlocked ? m_cGoodColor : m_cBadColor;
        m_Farming.color = m_PlotArea.FarmingUnlocked ? m_cGoodColor : m_cBadColor;
        m_Building.color = m_PlotArea.BuildingUnlocked ? m_cGoodColor : m_cBadColor;
        m_Electricity.color = m_PlotArea.ElectricityUnlocked ? m_cGoodColor : m_cBadColor;
        // The cut-off color overrides electricity even when it is unlocked.
        if (m_PlotArea.GetCutOffDueLatePayments)
        {
            m_Electricity.color = m_cDisabledColor;
        }

        m_Forestry.gameObject.SetActive(m_PlotArea.ForestryUnlocked);
        m_Farming.gameObject.SetActive(m_PlotArea.FarmingUnlocked);
        m_Building.gameObject.SetActive(m_PlotArea.BuildingUnlocked);
        m_Electricity.gameObject.SetActive(m_PlotArea.ElectricityUnlocked);

        // The product icon shows only when the idle farm is unlocked and has a current product.
        if (m_PlotArea.IdleFarmUnlocked)
        {
            ItemData item = m_PlotArea.GetIdleFarmLogic.GetCurrentProduct;
            if (item == null)
            {
                _productIcon.gameObject.SetActive(false);
            }
            else
            {
                _productIcon.gameObject.SetActive(true);
                _productIcon.sprite = item.Icon;
            }
        }
        else
        {
            _productIcon.gameObject.SetActive(false);
        }
    }
}
