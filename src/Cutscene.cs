/*
 * Base class for cutscenes that live in their own scene and move through Preparing, Underway and
 * Done. Start calls Prepare, which runs the date fade, resets the hold bar, applies the listed
 * scene objects and notifies every Cutscene in the scene, so finished ones unload their scenes.
 * Update waits m_fInitDelay in Preparing and then, in Underway, reads Space or gamepad B. Holding
 * fills a bar over two seconds and calls Continue when the bar is full and the hint is shown; an
 * early release calls Skip. Subclasses override Prepare, ClearUp, Continue and Skip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class Cutscene : MonoBehaviour
{
    public enum Phase
    {
        Preparing,
        Underway,
        Done,

        _MAX
    }

    [Header("Common")]
    [SerializeField] string m_sSceneName = "";

    [SerializeField] bool m_bFadeIn = true;
    [SerializeField] string m_sFadeInTextID = "";

    [SerializeField] float m_fInitDelay = 3.0f;

    [SerializeField] protected GameObject m_ContinueHint;
    [SerializeField] Image m_HoldProgress;

    [SerializeField] protected bool m_bSelfDestruct = true;

    [Header("Object IDs to notify")]
    [SerializeField] string[] m_sObjectIDs;

    protected Phase m_iPhase = Phase.Preparing;
    protected float m_fTimer = 0;

    float m_fSpaceHoldTimer = 0;

    public virtual void Prepare()
    {
        // The fade runs only when a DatePrinter exists. With a text ID it prints that localized
        // text; otherwise it only fades out.
        if(m_bFadeIn && DatePrinter.Instance != null)
        {
            if(m_sFadeInTextID != "")
            {
                DatePrinter.Instance.Print(LocalizedTexts.Get(m_sFadeInTextID));
            }
            else
            {
                DatePrinter.Instance.AutoFadeOut();
            }
        }

        m_HoldProgress.fillAmount = 0;
        m_HoldProgress.enabled = true;

        // apply objects
        foreach(var sceneObject in Utils.FindAllObjectsOfTypeInScene<CutSceneSceneObject>())
        {
            // An object whose ID appears twice in m_sObjectIDs gets Apply twice.
            foreach(string s in m_sObjectIDs)
            {
                if(sceneObject.m_sID == s)
                {
                    sceneObject.Apply();
                }
            }
        }

        // notify other cutscenes
        foreach(var other in Utils.FindAllObjectsOfTypeInScene<Cutscene>())
        {
            // This includes the cutscene itself, but it is still in Preparing, so only cutscenes
            // already in Done unload their scenes.
            other.OnNewCutsceneLoaded();
        }
    }

    /// <summary>
    /// The base Continue does not call this; subclasses that need the restore call it themselves.
    /// </summary>
    protected virtual void ClearUp()
    {
        // restore objects
        foreach(var sceneObject in Utils.FindAllObjectsOfTypeInScene<CutSceneSceneObject>())
        {
            foreach(string s in m_sObjectIDs)
            {
                if(sceneObject.m_sID == s)
                {
                    sceneObject.Restore();
                }
            }
        }
    }

    public virtual void Continue()
    {
        SetPhase(Phase.Done);

        m_ContinueHint.SetActive(false);
        m_HoldProgress.enabled = false;
    }

    /// <summary>
    /// Empty here, so a short tap does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void Skip()
    {
    }

    protected virtual void SetPhase(Phase p)
    {
        m_iPhase = p;
        if(m_iPhase == Phase.Done)
        {
            m_fTimer = 0;
        }
    }

    // unity updates

    public virtual void Start()
    {
        Prepare();
    }

    public virtual void Update()
    {
        switch(m_iPhase)
        {
        case Phase.Preparing:
        {
            // Input is ignored until this delay passes; with the default of 3 at 60 fps, that is
            // about 180 frames.
            m_fTimer += Time.deltaTime;
            if(m_fTimer >= m_fInitDelay)
            {
                SetPhase(Phase.Underway);
            }
        }
        break;
        case Phase.Underway:
        {
            if(Input.GetKey(KeyCode.Space) || ControllerSupport.Instance.IsButton(ControllerSupport.Button.Gamepad_B))
            {
                if(m_fSpaceHoldTimer < 1.0f)
                {
                    // The timer grows at 0.5 per second, so it takes two seconds of holding to
                    // reach 1.
                    m_fSpaceHoldTimer += Time.deltaTime * 0.5f;

                    if(m_fSpaceHoldTimer >= 1.0f)
                    {
                        m_fSpaceHoldTimer = 1.0f;
                        // If the bar fills while the hint is hidden, the timer stays at 1. Release
                        // then does not Skip, because 1 is not below 1, and resets it, so the
                        // player must hold again.
                        if(m_ContinueHint.activeSelf)
                            Continue();
                    }
                }

            }
            else
            {
                // Skip needs a release after more than 0.06 s of holding and before the bar is
                // full. For example, 0.5 s of holding gives 0.25, which calls Skip.
                if(m_fSpaceHoldTimer > 0.03f && m_fSpaceHoldTimer < 1.0f)
                {
                    Skip();
                }
                m_fSpaceHoldTimer = 0;
            }

            if(m_ContinueHint.activeSelf)
            {
                m_HoldProgress.fillAmount = m_fSpaceHoldTimer;
            }
            else
            {
                m_HoldProgress.fillAmount = 0;
            }
        }
        break;
        }
    }

    public virtual void OnNewCutsceneLoaded()
    {
        // Only a finished cutscene unloads its scene, and it does so asynchronously by name.
        if(m_iPhase == Phase.Done)
        {
            SceneManager.UnloadSceneAsync(m_sSceneName);
        }
    }
};
