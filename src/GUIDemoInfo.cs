/*
 * Paged info screen for the demo. Opening loads every texture under the locale's Demo/InfoScreens
 * resource folder, shows the first, and enables Previous/Next by page; closing unloads them. It
 * also pulses the wishlist label's colour. Its buttons open a store page, open a survey link
 * chosen by locale, return to the main menu or continue playing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIDemoInfo : GUIWindow
{

    [SerializeField] private GameObject m_Previous;
    [SerializeField] private GameObject m_Next;
    [SerializeField] private GameObject m_Continue;
    [SerializeField] private RawImage m_CurrentImage;
    [SerializeField] private TextMeshProUGUI m_tmpWishlistButtonLabel;
    [SerializeField] private Color m_WishlistPulseColor;
    [SerializeField] private float m_fPulseRate = 3f;

    [SerializeField] private string m_sSurveyLink;
    [SerializeField] private string m_sSurveyLink_PL;

    private int m_iInfoID;
    private Texture[] m_Images;

    private float m_fSinTimer;
    private void Update()
    {
        // The absolute sine runs 0..1 twice per sine period, so with rate 3 one pulse lasts π/3 ≈
        // 1.05 s.
        m_fSinTimer += Time.smoothDeltaTime * m_fPulseRate;
        m_tmpWishlistButtonLabel.color = Color.Lerp(Color.white, m_WishlistPulseColor, Mathf.Abs(Mathf.Sin(m_fSinTimer)));
    }

    public override void Open()
    {
        base.Open();
        Load();
        // The Continue button only appears when running the demo.
        m_Continue.SetActive(Version.Instance.IsDemo());
        Refresh();
    }

    public override void Close()
    {
        Clear();
        base.Close();
    }

    public override void Refresh()
    {
        // With no images for the locale nothing is drawn, and base.Refresh is skipped too.
        if (m_Images == null || m_Images.Length == 0)
        {
            return;
        }

        base.Refresh();
        // Previous hides on the first page and Next on the last.
        m_Previous.SetActive(m_iInfoID > 0);
        m_Next.SetActive(m_iInfoID < m_Images.Length - 1);
        m_CurrentImage.texture = m_Images[m_iInfoID];
    }

    public void OnNext()
    {
        m_iInfoID++;
        // Clamped to the last index, so extra presses stay on the final image.
        if(m_iInfoID > m_Images.Length - 1)
        {
            m_iInfoID = m_Images.Length - 1;
        }
        Refresh();
    }

    public void OnPrevious()
    {
        m_iInfoID--;
        if (m_iInfoID < 0)
        {
            m_iInfoID = 0;
        }
        Refresh();
    }

    public void OnWishlist()
    {
        Application.OpenURL("https://store.steampowered.com/app/1137750/Farmers_Life/");
    }

    public void OnExitToMainMenu()
    {
        GameManager.Instance.ReturnToMainMenuPressed();
    }

    public void OnContinuePlaying()
    {
        GameManager.Instance.OnFreeRoam();
        Close();
    }

    public void OnFeedback()
    {
        // Locale "PL" gets the Polish survey link; every other locale gets the default one.
        if(LocalizedTexts.ms_sLocale == "PL")
        {
            Application.OpenURL(m_sSurveyLink_PL);
        }
        else
        {
            Application.OpenURL(m_sSurveyLink);
        }
    }

    public void SetContinue(bool b)
    {
        m_Continue.SetActive(b);
    }

    private void Load()
    {
        string locale = LocalizedTexts.ms_sLocale;
        m_Images = Resources.LoadAll<Texture>("Demo/InfoScreens/" + locale);
        // Resetting to page 0 on every load makes each reopening start at the first image.
        m_iInfoID = 0;
    }

    private void Clear()
    {
        if(m_Images != null)
        {
            for (int i = 0; i < m_Images.Length; i++)
            {
                // Each loaded texture is unloaded and the array dropped, so the images leave
                // memory once the window closes.
                Resources.UnloadAsset(m_Images[i]);
                m_Images[i] = null;
            }
            m_Images = null;
        }
    }


}
