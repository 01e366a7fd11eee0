/*
 * Plays the meeting of two actors: walking, a hug, fading ghosts and final music, all timed by
 * OnAnimEvent methods that the root Animator's clips call. When a CameraController exists, Prepare
 * freezes the animation and takes over the gameplay camera by parenting it under the test camera.
 * It also stops time, hides the HUD and dresses the actors with the player's clothing. The
 * animation then starts when the DatePrinter reports its fade-out is complete. Without a
 * CameraController the animation plays at once. Continue runs ClearUp, which undoes the takeover,
 * raises a quest event and unloads the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CutsceneBrothersMeeting : Cutscene
{
    [Header("Meeting")]
    [SerializeField] GameObject m_KazekActor;
    [SerializeField] GameObject m_BrotherActor;
    /// <summary>
    /// Combined hugging model, shown in place of both single actors between the Hug and Stare
    /// events.
    /// </summary>
    [SerializeField] GameObject m_Huggers;
    [SerializeField] GameObject m_KazekHugger;
    /// <summary>
    /// Update indexes entries 0 and 1, so this needs at least two entries whenever the player's
    /// default-hat renderers were collected.
    /// </summary>
    [SerializeField] Renderer[] m_KazekDefaultHats;
    [SerializeField] Camera m_TestCamera;

    [SerializeField] AudioClip m_FinalFlightMusic;

    Animator m_AC;
    Animator m_AC_Kazek;
    Animator m_AC_Brother;

    public Material m_GhostMaterial;
    /// <summary>
    /// Tint read from the material in Prepare; the fade scales it, and OnDestroy writes it back.
    /// </summary>
    Color m_cGhosts = Color.white;

    /// <summary>
    /// Filled only when the player wears the default hat; Update toggles these renderers.
    /// </summary>
    List<Renderer> m_DefaultHatRenderers = new List<Renderer>();

    bool m_bShowGhosts = false;
    float m_fGhostFade = 0;

    /// <summary>
    /// Stays null unless the gameplay camera was taken over; LateUpdate and ClearUp depend on that.
    /// </summary>
    Camera m_ActualCamera = null;
    Transform m_tPreviousTCParent = null;

    AudioSource m_AS;

    /// <summary>
    /// Seconds since the last key went down while the continue hint is shown.
    /// </summary>
    float m_fNoKeyPressedTime = 0;

    void OnDestroy()
    {
        // just to make sure
        m_GhostMaterial.SetColor("_TintColor", m_cGhosts);
    }

    public override void Prepare()
    {
        base.Prepare();

        // The Animator on this object drives the whole cutscene timeline and its animation events.
        m_AC = GetComponent<Animator>();
        // freeze WHOLE ANIMATION at start
        m_AC.speed = 0;

        m_AC_Kazek = m_KazekActor.GetComponent<Animator>();
        m_AC_Brother = m_BrotherActor.GetComponent<Animator>();

        m_cGhosts = m_GhostMaterial.GetColor("_TintColor");

        m_fGhostFade = 0;
        // Multiplying by 0 zeroes every channel, alpha included, so the ghosts start invisible.
        m_GhostMaterial.SetColor("_TintColor", m_cGhosts * m_fGhostFade);

        m_Huggers.SetActive(false);

        m_AS = GetComponent<AudioSource>();

        // cutscenes are often loaded from the main menu, which doesn't have a controller instance
        if(CameraController.Instance != null)
        {
            // stop ingame stuff
            Player.Instance.GetComponent<InputBasedMovementController>().enabled = false;
            CameraController.Instance.enabled = false;

            // take over camera
            m_TestCamera.enabled = false;
            // Saved so ClearUp can re-parent the camera rig where it was.
            m_tPreviousTCParent = CameraController.Instance.transform.parent;

            m_ActualCamera = CameraController.Instance.GetComponent<Camera>();
            m_ActualCamera.transform.parent = m_TestCamera.transform;
            // The chained assignment sets the CameraController's local rotation to zero and then
            // the camera's local position. Because the camera component is on the same object, the
            // camera now sits exactly at the test camera.
            m_ActualCamera.transform.localPosition =
                CameraController.Instance.transform.localEulerAngles = Vector3.zero;

            // adjust game
            TimeController.Instance.SetTimePassMode(TimePassMode.Stop);
            WeatherForecast.Instance.ForceWeather(WeatherForecast.WeatherType.ClearSunny, false);
            GUIInteractions.Instance.HideInteractions();
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.SetHUDVisible(false, false);
            GUIManager.Instance.enabled = false;
            Player.Instance.Physiology.ChangeMode(PhysiologyMode.tutorial);
            // This event is what unfreezes the animation; ClearUp unsubscribes from it.
            DatePrinter.Instance.OnFadeOoutComplete += OnDateFadeoutComplete;

            // items are all holstered, when scene is loaded from the title screen, isn't it?
            Player.Instance.Inventory.HolsterEquippedItem();

            if(Player.Instance.CurrentActivity != null)
                Player.Instance.CurrentActivity.EndActivity();

            // initialize some things
            TextCodeToLabel[] com = GetComponentsInChildren<TextCodeToLabel>(true);
            foreach(var c in com)
            {
                c.ReloadLanguage();
            }

            // we have to show the cutscene on top of the actual game;
            // we do this by attaching clothing to our static models instead of the actual player model
            m_ContinueHint.SetActive(false);
            GUIManager.Instance.GUICutscene.Open();

            Clothing c2 = Player.Instance.Clothing;

            c2.ApplyToExternalModel(m_KazekHugger);
            c2.ApplyToExternalModel(m_KazekActor);

            // for kazek, check the hat and remember if its the default one;
            ClothingItem hat = c2.Get(ClothingItem.Mode.Hat);

            // If the player wears any hat other than the default, the scene's own default-hat
            // renderers are turned off so only the applied clothing shows. Otherwise the player's
            // external hat renderers are collected so Update can switch them against the scene
            // hats.
            if(hat == null || hat.ItemData.name != "KazekDefaultHat")
            {
                // default hat shouldn't be visible then, so disable it!
                foreach(var r in m_KazekDefaultHats)
                {
                    r.enabled = false;
                }
            }
            else
            {
                c2.GetExternalModels(ClothingItem.Mode.Hat, m_DefaultHatRenderers);
            }
        }
        else
        {
            // No gameplay to take over, so the animation plays at once with the test camera and no
            // fade event.
            m_AC.speed = 1f;
        }
    }

    public override void Continue()
    {
        base.Continue();
        // base.Continue has already set Done, so the OnNewCutsceneLoaded call that ClearUp
        // schedules will unload this scene.
        ClearUp();
    }
    protected override void ClearUp()
    {
        base.ClearUp();

        if(CameraController.Instance != null)
        {
            Player.Instance.GetComponent<InputBasedMovementController>().enabled = true;
            CameraController.Instance.enabled = true;
            // The camera shares this transform, so re-parenting it moves the camera back too.
            CameraController.Instance.transform.parent = m_tPreviousTCParent;

            // Zeroes local position and rotation against the restored parent.
            m_ActualCamera.transform.localPosition =
                CameraController.Instance.transform.localEulerAngles = Vector3.zero;
            m_ActualCamera = null;

            TimeController.Instance.SetTimePassMode(TimePassMode.Normal);
            GUIInteractions.Instance.UnHideInteractions();
            GUIManager.Instance.CloseAllWindows();
            GUIManager.Instance.SetHUDVisible(true, true);
            GUIManager.Instance.enabled = true;
            Player.Instance.Physiology.ChangeMode(PhysiologyMode.normal);

            DatePrinter.Instance.Print(" ");
            DatePrinter.Instance.OnFadeOoutComplete -= OnDateFadeoutComplete;

            // initiate kazek going to tutorial store by triggering the harvester activation
            QuestManager.Instance.OnQuestEventDelayed(Quest.Event.HarvesterActivated, 1.0f);

            // show default hats again
            foreach(var r in m_DefaultHatRenderers)
            {
                r.enabled = true;
            }
            // Cleared so Update stops toggling these renderers once the clothing models are
            // destroyed.
            m_DefaultHatRenderers.Clear();

            // detach clothing
            Player.Instance.Clothing.DetroyExternalModels();

            
            if(m_bSelfDestruct)
            {
                // Called by name after 0.2 s; since the phase is Done, this unloads the cutscene's
                // own scene. It runs only in the gameplay branch.
                Invoke("OnNewCutsceneLoaded", 0.2f);
            }
        }
    }

    public override void Update()
    {
        base.Update();

        // Only the frame a key goes down counts as a press, so a held key still lets the hint hide
        // two seconds after it went down. The base Update needs the hint to be visible before it
        // allows Continue and shows the bar.
        if(Input.anyKeyDown)
        {
            if(!m_ContinueHint.activeSelf)
                m_ContinueHint.SetActive(true);

            m_fNoKeyPressedTime = 0;
        }
        else
        {
            if(m_ContinueHint.activeSelf)
            {
                m_fNoKeyPressedTime += Time.deltaTime;
                if(m_fNoKeyPressedTime > 2.0f)
                {
                    m_ContinueHint.SetActive(false);
                }
            }
        }

        if(m_bShowGhosts)
        {
            if(m_fGhostFade < 1.0f)
            {
                // The fade moves toward its target at one unit per second, so a full fade in or
                // out takes one second.
                m_fGhostFade += Time.deltaTime;
                if(m_fGhostFade > 1.0f)
                {
                    m_fGhostFade = 1.0f;
                }
            }

        }
        else
        {
            if(m_fGhostFade > 0)
            {
                m_fGhostFade -= Time.deltaTime;
                if(m_fGhostFade < 0)
                {
                    m_fGhostFade = 0;
                }
            }
        }
        // For example, a fade of 0.5 halves every channel of the original tint, alpha included.
        m_GhostMaterial.SetColor("_TintColor", m_cGhosts * m_fGhostFade);

        // show proper hat
        foreach(var r in m_DefaultHatRenderers)
        {
            // The player's hat shows only while both scene default hats are inactive in the
            // hierarchy.
            r.enabled = !m_KazekDefaultHats[0].gameObject.activeInHierarchy &&
                        !m_KazekDefaultHats[1].gameObject.activeInHierarchy;
        }
    }

    public void LateUpdate()
    {
        // copy FOV to actual camera every frame
        if(m_ActualCamera != null)
        {
            // The test camera's field of view may be animated; copying it in LateUpdate applies
            // each frame's value to the real camera.
            m_ActualCamera.fieldOfView = m_TestCamera.fieldOfView;
        }
    }

    void OnDateFadeoutComplete()
    {
        Debug.Log("Meeting.OnDateFadeoutComplete");

        // unfreeze whole animation
        m_AC.speed = 1;
    }
    // animation events

    public void OnAnimEvent_Walk_Kazek()
    {
        Debug.Log("WALK - KAZEK");
        // Each event fires a trigger of the same name on the actor's own Animator.
        m_AC_Kazek.SetTrigger("Walk");
    }

    public void OnAnimEvent_Walk_Brother()
    {
        Debug.Log("WALK - BROTHER");
        m_AC_Brother.SetTrigger("Walk");
    }

    public void OnAnimEvent_Hug()
    {
        Debug.Log("HUG");
        // The hug swaps in the combined model and hides both actors; OnAnimEvent_Stare reverses
        // the swap.
        m_Huggers.SetActive(true);
        m_KazekActor.SetActive(false);
        m_BrotherActor.SetActive(false);
    }

    public void OnAnimEvent_Stare()
    {
        Debug.Log("STARE");
        m_Huggers.SetActive(false);
        m_KazekActor.SetActive(true);
        m_BrotherActor.SetActive(true);

        m_AC_Kazek.SetTrigger("Stare");
        m_AC_Brother.SetTrigger("Stare");
    }

    public void OnAnimEvent_ShowGhosts()
    {
        Debug.Log("SHOW GHOSTS");
        m_bShowGhosts = true;
    }

    public void OnAnimEvent_HideGhosts()
    {
        Debug.Log("HIDE GHOSTS");
        m_bShowGhosts = false;
    }

    public void OnAnimEvent_FinalLook()
    {
        Debug.Log("FINAL LOOK");
        m_AC_Kazek.SetTrigger("FinalLook");
        m_AC_Brother.SetTrigger("FinalLook");
    }

    public void OnAnimEvent_FinalMusic()
    {
        Debug.Log("FINAL MUSIC");
        // Swaps the clip and plays it from the start on the cutscene's AudioSource.
        m_AS.clip = m_FinalFlightMusic;
        m_AS.Play();
    }
};
