/*
 * Runs a single on-screen panel for farming machines. The panel has a progress bar whose colour
 * follows thresholds, a materials icon with three states, and an item slot that shows a sprite
 * with a text label. Awake stores the newest panel in the static Instance property, and machines
 * reach the panel through it, for example by calling ShowItem and then SetupItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFarmingMachine : MonoBehaviour
{
    [SerializeField] private GameObject m_goItemSprite;

    [SerializeField] private Sprite m_sMaterialOkSprite;
    [SerializeField] private Sprite m_sMaterialLowSprite;
    [SerializeField] private Sprite m_sMaterialEmptySprite;

    [SerializeField] private Sprite m_sMaterialInfoSeedBagSprite;
    [SerializeField] private Sprite m_sMaterialInfoFertilizerRawSprite;
    [SerializeField] private Sprite m_sMaterialInfoFertilizerStableSprite;
    [SerializeField] private Sprite m_sMaterialInfoFertilizerExpiredSprite;
    [SerializeField] private Sprite m_sMaterialInfoFertilizerToxicSprite;

    [Header("Planter")]
    [SerializeField] private GameObject m_goMaterialsIcon;
    [SerializeField] private GameObject m_goProgressBar;
    [SerializeField] private GameObject m_goProgressLabel;

    /// <summary>
    /// Awake points this at the panel that woke most recently. If another panel was already
    /// registered, Awake first destroys that earlier component.
    /// </summary>
    public static GUIFarmingMachine Instance { get; private set; }
    private GenericReference<FarmingMachine> m_AssignedMachine;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(Instance);
            Instance = this;
        }
    }
    //-------------------------------------------------------------------------------------
    // LEGACY CODE
    public void Draw(float progress)
    {
        if (m_goMaterialsIcon.gameObject.activeSelf == false)
            m_goMaterialsIcon.gameObject.SetActive(true);

        // The progress value is written straight into the scrollbar size. The child named On is
        // then tinted green above 0.6, yellow above 0.3 and red otherwise, so 0.5 gives yellow and
        // exactly 0.3 gives red.
        m_goProgressBar.GetComponent<Scrollbar>().size = progress;
        if (progress > 0.6f)
        {
            m_goProgressBar.transform.Find("On").GetComponent<Image>().color = Color.green;
        }
        else if (progress > 0.3f)
        {
            m_goProgressBar.transform.Find("On").GetComponent<Image>().color = Color.yellow;
        }
        else
        {
            m_goProgressBar.transform.Find("On").GetComponent<Image>().color = Color.red;
        }
    }
    public void SetMaterialStatus(int status)
    {
        // Status 0, 1 and 2 each turn on one of the children Ok, Low and Empty and hide the other
        // two. Any other value leaves the icon as it is.
        switch (status)
        {
            case 0:
                m_goMaterialsIcon.transform.Find("Ok").gameObject.SetActive(true);
                m_goMaterialsIcon.transform.Find("Low").gameObject.SetActive(false);
                m_goMaterialsIcon.transform.Find("Empty").gameObject.SetActive(false);
                break;
            case 1:
                m_goMaterialsIcon.transform.Find("Ok").gameObject.SetActive(false);
                m_goMaterialsIcon.transform.Find("Low").gameObject.SetActive(true);
                m_goMaterialsIcon.transform.Find("Empty").gameObject.SetActive(false);
                break;
            case 2:
                m_goMaterialsIcon.transform.Find("Ok").gameObject.SetActive(false);
                m_goMaterialsIcon.transform.Find("Low").gameObject.SetActive(false);
                m_goMaterialsIcon.transform.Find("Empty").gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }
    public void Show()
    {
        // Hides the materials icon; the next Draw call turns it back on.
        m_goMaterialsIcon.gameObject.SetActive(false);
    }
    //-------------------------------------------------------------------------------------

    public void ShowItem(bool s)
    {
        m_goItemSprite.gameObject.SetActive(s);
    }

    public void SetupItem(Sprite sprite, string sInfo = "")
    {

        Image img = m_goItemSprite.GetComponent<Image>();
        img.sprite = sprite;

        // The label is a child named Count. Leaving out sInfo writes an empty string, which clears
        // any text shown before.
        Text txt = m_goItemSprite.transform.Find("Count").GetComponent<Text>();
        txt.text = sInfo;
    }
}
