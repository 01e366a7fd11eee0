/*
 * Shows a survey button once per survey ID and opens the survey link when it is clicked.
 * DelayedInit uses PlayerPrefs and the demo flag to decide whether to show it. It then either
 * schedules Init to reveal the button and play its enter animation, or deactivates the whole
 * object.
 */
using UnityEngine;

public class SurveyManager : MonoBehaviour
{
    [SerializeField]
    private int m_iSurveyID;

    [SerializeField]
    private string m_sSurveyLink;

    [SerializeField]
    private string m_sSurveyLink_PL;

    [SerializeField]
    private GameObject m_PigButton;

    [SerializeField]
    private AudioClip[] m_acOinks;

    private bool m_bShowSurvey;

    private Animation m_Anim;

    private AudioSource m_AS;

    private void Start()
    {
        this.m_PigButton.SetActive(false);
    }

    public void DelayedInit(float fDelay)
    {
        this.m_Anim = base.GetComponent<Animation>();
        this.m_AS = base.GetComponent<AudioSource>();
        this.m_PigButton.SetActive(false);
        if (PlayerPrefs.HasKey("Survey"))
        {
            int @int = PlayerPrefs.GetInt("Survey");
            // Shows the button only when the stored ID is lower than this survey's, so a survey
            // with a higher ID appears even after an earlier one was clicked.
            this.m_bShowSurvey = (@int < this.m_iSurveyID);
        }
        else
        {
            this.m_bShowSurvey = true;
        }
        if (Version.Instance.IsDemo())
        {
            this.m_bShowSurvey = false;
        }
        if (this.m_bShowSurvey)
        {
            base.Invoke("Init", 1f + fDelay);
            return;
        }
        base.gameObject.SetActive(false);
    }

    private void Init()
    {
        this.m_PigButton.SetActive(true);
        this.m_Anim.Play("Survey_Enter");
    }

    public void OnPigButtonClicked()
    {
        // Storing this ID keeps the button from returning on later runs.
        PlayerPrefs.SetInt("Survey", this.m_iSurveyID);
        this.m_PigButton.SetActive(false);
        if (LocalizedTexts.ms_sLocale == "PL")
        {
            Application.OpenURL(this.m_sSurveyLink_PL);
            return;
        }
        Application.OpenURL(this.m_sSurveyLink);
    }

    public void Oink()
    {
        // The integer Random.Range excludes its upper bound, so any clip can play; the array needs
        // at least one clip.
        this.m_AS.PlayOneShot(this.m_acOinks[UnityEngine.Random.Range(0, this.m_acOinks.Length)]);
    }
}
