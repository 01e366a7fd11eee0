/*
 * Runs one work slot of a crafting station. It counts down a recipe's work time in game seconds,
 * with pause support, and fades looping work audio in while busy and out when freed. It also
 * animates "visual items" that slide from a source to a target transform. The station starts,
 * continues, holds or clears the slot and feeds it elapsed time. The slot's state, timer, hold
 * flag, recipe name and any fireplate setting are saved as a pipe-separated string.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingSlot : MonoBehaviour
{
    /// <summary>
    /// Recipe name read from save data; SetupFromData stores only the name here and does not set
    /// m_Recipe.
    /// </summary>
    private string m_sLoadedRecipeName = "";
    public enum State
    {
        Free,
        Busy,
        Broken
    }

    /// <summary>
    /// A purely visual object that waits out a delay, slides from source to target, and can slide
    /// back out and hide.
    /// </summary>
    public class VisualItem
    {
        private GameObject m_GO;
        private Transform m_tSource;
        private float m_fDelay;
        private Transform m_tTarget;
        private ItemData m_Data;
        private GameObject m_CallReceiver;
        /// <summary>
        /// Direction of the slide; CraftingSlot.Clear sets it to false so the item slides back to
        /// its source.
        /// </summary>
        public bool m_bFadingIn = true;
        /// <summary>
        /// Slide progress, where 0 is at the source and 1 at the target.
        /// </summary>
        private float m_fFade = 0;

        public VisualItem(GameObject go, float fDelay, Transform tSource, Transform tTarget)
        {
            m_GO = go;
            m_tSource = tSource;

            m_fDelay = fDelay;
            m_tTarget = tTarget;
            if (fDelay > 0)
            {
                // Items with a delay stay hidden until the delay runs out.
                go.SetActive(false);
            }
        }

        public VisualItem(GameObject go, float fDelay, Transform tSource, Transform tTarget, ItemData data, GameObject callWhenDone)
        {
            m_GO = go;
            m_tSource = tSource;

            m_fDelay = fDelay;
            m_tTarget = tTarget;
            if (fDelay > 0)
            {
                go.SetActive(false);
            }
            m_Data = data;
            // Object that receives OnVisualItemArrived when the slide finishes.
            m_CallReceiver = callWhenDone;
        }

        public void Update(float fDeltaTime)
        {
            if (m_bFadingIn)
            {
                if (m_fDelay > 0)
                {
                    //waiting
                    m_fDelay -= fDeltaTime;
                    if (m_fDelay <= 0)
                    {
                        // The item appears on the frame its delay ends; movement starts on the
                        // next Update.
                        m_GO.SetActive(true);
                        return;
                    }
                }
                else
                {
                    //fading in to final position
                    if (m_fFade < 1f)
                    {
                        // The delay uses the passed delta, but the slide uses Time.smoothDeltaTime
                        // at 1.5 per second, so a slide takes about 0.67 seconds.
                        m_fFade += Time.smoothDeltaTime * 1.5f;
                        if (m_fFade > 1f)
                        {
                            m_fFade = 1;
                            if (m_CallReceiver)
                            {
                                // This runs inside the clamp branch, so the message is sent once
                                // per slide. DontRequireReceiver avoids an error when nothing
                                // handles it.
                                m_CallReceiver.SendMessage("OnVisualItemArrived", m_Data, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                        m_GO.transform.position = Vector3.Lerp(m_tSource.position, m_tTarget.position, m_fFade);
                        return;
                    }
                }
            }
            else
            {
                //fading out to source position
                if (m_fFade > 0)
                {
                    m_fFade -= Time.smoothDeltaTime * 1.5f;
                    if (m_fFade < 0)
                    {
                        m_fFade = 0;
                    }
                    m_GO.transform.position = Vector3.Lerp(m_tSource.position, m_tTarget.position, m_fFade);
                    if (m_fFade <= 0)
                    {
                        // Hidden again once it is back at the source.
                        m_GO.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Snaps straight to the target with no delay and without sending the arrival message.
        /// </summary>
        public void ForceFinished()
        {
            m_fDelay = 0;
            m_fFade = 1;
            m_bFadingIn = true;
            m_GO.SetActive(true);
            m_GO.transform.position = m_tTarget.position;
        }
    }

    CraftingSlot.State m_iState;
    CraftingRecipe m_Recipe;
    /// <summary>
    /// Remaining work in game seconds; it turns negative once the work runs past its finish.
    /// </summary>
    protected float m_fWorkTime;
    private List<VisualItem> m_VisualItems = new List<VisualItem>();

    private bool m_bOnHold;

    /// <summary>
    /// Volume envelope of the work audio, separate from VisualItem's slide value.
    /// </summary>
    private float m_fFade = 0;
    //sound
    private AudioSource m_AS;
    private AudioClip[] m_RandomWorkSounds;

    // Use this for initialization
    void Awake ()
    {
        // Neutral speed by default; StartCrafting divides the work time by this value.
        Efficiency = 1f;
        m_AS = GetComponent<AudioSource>();
    }
	
	// Update is called once per frame
	void Update ()
    {
		if (IsBusy())
        {
            if (m_fFade < 1)
            {
                // Fading in at 0.2 per second takes about 5 seconds to reach full volume.
                m_fFade += Time.smoothDeltaTime * 0.2f;
                if (m_fFade > 1)
                {
                    m_fFade = 1;
                }
                m_AS.volume = m_fFade;
            }

            // When random clips are set, a new clip is picked each time the previous one stops, so
            // work sounds loop with variety.
            if ((m_RandomWorkSounds != null) && !m_AS.isPlaying)
            {
                //let's play random sound
                m_AS.clip = m_RandomWorkSounds[UnityEngine.Random.Range(0, m_RandomWorkSounds.Length)];
                m_AS.Play();
            }
        }
        else
        {
            //fading out
            if (m_fFade > 0)
            {
                // Fading out at 0.5 per second takes about 2 seconds, after which the AudioSource
                // is disabled.
                m_fFade -= Time.smoothDeltaTime * 0.5f;
                if (m_fFade < 0)
                {
                    m_fFade = 0;
                }
                m_AS.volume = m_fFade;
                m_AS.enabled = m_AS.volume > 0;
                if (m_fFade <= 0f)
                {
                    // Visual items and the objects under the "Rings" child are removed only once
                    // the audio has faded out, which gives Clear's slide-back time to play.
                    m_VisualItems.Clear();
                    Utils.DestroyChildrenOf(transform, transform.Find("Rings"));
                }
            }
        }

        foreach(VisualItem visItem in m_VisualItems)
        {
            visItem.Update(Time.smoothDeltaTime);
        }
	}

    public void Skip()
    {
        // Negative work time makes IsDone true right away.
        m_fWorkTime = -1;
    }

    public void StartCrafting(CraftingRecipe recipe)
    {
        m_iState = State.Busy;
        m_Recipe = recipe;
        // Hours are turned into seconds and scaled by efficiency; a 2-hour recipe at efficiency 2
        // needs 3600 seconds.
        m_fWorkTime = recipe.FabricationTime * 60f * 60f/Efficiency;
        m_fFade = 0;
        m_bOnHold = false;

        m_AS.enabled = true;
        m_AS.Play();
    }

    /// <summary>
    /// Resumes a recipe without touching the remaining work time. The audio fades in again from
    /// zero and visual items snap to their targets.
    /// </summary>
    public void ContinueCrafting(CraftingRecipe recipe)
    {
        m_Recipe = recipe;
        m_fFade = 0;
        SetOnHold(false);

        foreach( VisualItem visItem in m_VisualItems)
        {
            visItem.ForceFinished();
        }
    }

    public void SetRandomWorkSounds(AudioClip[] clips)
    {
        m_RandomWorkSounds = clips;
    }

    /// <summary>
    /// Frees the slot and starts the slide-back of every visual item; Update then fades the audio
    /// and finally discards the items.
    /// </summary>
    public void Clear()
    {
        //stop playing sounds
        m_RandomWorkSounds = null;

        //this also means gray out everything visual
        m_iState = CraftingSlot.State.Free;
        m_Recipe = null;
        m_fWorkTime = 0;

        foreach(VisualItem vItem in m_VisualItems)
        {
            vItem.m_bFadingIn = false;
        }
    }

    public void OnTimePassed(float fDeltaTime)
    {
        // Time passed while on hold is not counted at all.
        if(IsOnHold())
        {
            return;
        }
        //what's left to process
        m_fWorkTime -= fDeltaTime;
    }

    public float Efficiency
    {
        get;
        set;
    }

    public void AddVisualItem(GameObject go, float fDelay, Transform tSource, Transform tTarget)
    {
        // Item, rigidbody and all colliders (inactive children included) are removed so the copy
        // takes no part in physics or interaction; Unity's Destroy takes effect at the end of the
        // frame.
        Destroy(go.GetComponent<Item>());
        Destroy(go.GetComponent<Rigidbody>());
        Collider[] cols = go.GetComponentsInChildren<Collider>(true);
        foreach (Collider c in cols)
        {
            Destroy(c);
        }

        // Uses the constructor without a receiver, so no arrival message is sent.
        m_VisualItems.Add(new VisualItem(go, fDelay, tSource, tTarget));
    }

    public void SetAudioClip(AudioClip clip)
    {
        m_AS.clip = clip;
    }

    public void SetOnHold(bool s)
    {
        m_bOnHold = s;

        if (s)
        {
            if (m_AS.isPlaying)
            {
                m_AS.Pause();
            }
        }
        else
        {
            // Playback resumes only for a busy slot whose AudioSource has not been disabled by the
            // fade-out.
            if (IsBusy() && !m_AS.isPlaying && m_AS.enabled)
            {
                m_AS.Play();
            }
        }
    }

    public CraftingRecipe GetRecipe()
    {
        return m_Recipe;
    }

    public float GetWorkTimeLeft()
    {
        return m_fWorkTime;
    }

    public float GetOverTime()
    {
        // Seconds worked past the finish; zero while work remains.
        return Mathf.Clamp(-m_fWorkTime, 0f, Mathf.Infinity);
    }

    public string GetLoadedRecipeName()
    {
        return m_sLoadedRecipeName;
    }

    //---------------------------------------------
    //states
    public bool IsBusy()
    {
        return m_iState == State.Busy;
    }

    public bool IsFree()
    {
        return m_iState == State.Free;
    }

    public bool IsOnHold()
    {
        return m_bOnHold;
    }

    public bool IsDone()
    {
        return m_fWorkTime <= 0f;
    }

    public string GetSaveData()
    {
        string data = "";

        // Format: state number, work time, hold flag 1 or 0, recipe name or 0, and fireplate
        // setting or 0, separated by pipes.
        data += ((int)m_iState).ToString() + "|" + m_fWorkTime + "|" + (m_bOnHold ? "1" : "0");
        if (m_Recipe != null)
        {
            data += "|" + m_Recipe.name;
        }
        else
        {
            data += "|0";
        }

        StoveFireplate fp = GetComponent<StoveFireplate>();
        if (fp != null)
        {
            data += "|" + fp.CurrentSetting;
        }
        else
        {
            data += "|0";
        }
        return data;
    }

    public void SetupFromData(string sData)
    {
        string[] split = sData.Split('|');
        // All five fields are parsed by position, so a string from GetSaveData is expected.
        m_iState = (CraftingSlot.State) int.Parse(split[0]);
        m_fWorkTime = Utils.GetFloat(split[1]);
        m_bOnHold = split[2] == "1";
        if (split[3] != "0")
        {
            m_sLoadedRecipeName = split[3];
        }

        StoveFireplate fp = GetComponent<StoveFireplate>();
        if (fp != null)
        {
            // The fireplate field is parsed only when a StoveFireplate is present; otherwise it is
            // ignored.
            fp.SetRadius(int.Parse(split[4]));
        }
    }
}
