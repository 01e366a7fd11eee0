/*
 * A chest item that rises out of and sinks back into the ground through a four-step mode. DigOut
 * and DigIn start a transition with an animator trigger and a sound. OnAnimDugOut and OnAnimDugIn
 * finish the transition and set the resting mode. The save string holds the mode name and the
 * contents. SetupFromData refills the contents and, if the chest was rising or already out, calls
 * DigOut again.
 */
using UnityEngine;

public class HaloweenChest : Item
{
    [SerializeField] private Animator m_Animator;
    [SerializeField] private AudioSource m_AudioSource;

    public enum Mode
    {
        Underground,
        DiggingOut,
        Out,
        DiggingIn
    }

    public Mode m_iMode = Mode.Underground;

    public override bool IgnoreSave { get; set; } = true;

    public void SetActive(bool b)
    {
        gameObject.SetActive(b);
    }
    public void AddItem(ItemData data, int iQty)
    {
        ItemContainer.AddItemsFromData(data, iQty);
    }
    public void AddItem(Ingredient ing)
    {
        ItemContainer.AddItemsFromData(ing._itemData, (int)ing._fAmount);
    }

    public void DigOut()
    {
        // Repeat calls are ignored while the chest is rising or out. From Underground or
        // DiggingIn, each call shows the object, triggers the animation, plays the sound and
        // unlocks the achievement.
        if((m_iMode != Mode.DiggingOut) && (m_iMode != Mode.Out))
        {
            SetActive(true);
            m_Animator.SetTrigger("DigOut");
            m_iMode = Mode.DiggingOut;
            m_AudioSource.Play();
            AchievementsManager.Instance.UnlockAchievement(AchievementNames.ISeeDeadPeople);
        }
    }
    public void DigIn()
    {
        // From DiggingOut or Out this starts sinking. If the chest is already Underground, the
        // object is only hidden. While it is DiggingIn, nothing happens.
        if ((m_iMode != Mode.DiggingIn) && (m_iMode != Mode.Underground))
        {
            m_Animator.SetTrigger("DigIn");
            m_iMode = Mode.DiggingIn;
            m_AudioSource.Play();
        }
        else if(m_iMode == Mode.Underground)
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// When sinking ends, the mode goes back to Underground and the object is hidden.
    /// </summary>
    public void OnAnimDugIn()
    {
        m_iMode = Mode.Underground;
        SetActive(false);
    }
    public void OnAnimDugOut()
    {
        m_iMode = Mode.Out;
    }

    public string GetSaveData()
    {
        if (ItemContainer == null)
        {
            GenerateContainer();
        }
        string ret = this.ItemContainer.GetSaveData().Replace(":", "&");
        if (ret == "")
        {
            ret = "NULL";
        }
        // The mode name comes first, before '|'. For example, an emptied chest that is out saves
        // as "Out|NULL".
        ret = m_iMode + "|" + ret;
        return ret;
    }

    

    public void SetupFromData(string sData)
    {
        if (ItemContainer == null)
        {
            GenerateContainer();
        }
        string[] sParts = sData.Split('|');
        // The parsed mode is only checked below and is not stored in m_iMode. A name that does not
        // match any mode reads as Underground.
        var mode = ModeFromString(sParts[0]);
        if (sParts[1] != "NULL")
        {
            string[] sItems;
            if (sParts[1].Contains("&"))
            {
                sItems = sParts[1].Split('&');
            }
            else
            {
                sItems = new string[] { sParts[1] };
            }
            foreach (string s in sItems)
            {
                string[] sIndividual = s.Split(',');
                ItemData item = SaveFileManager.Instance.GetItemDataByString(sIndividual[0]);
                int iQty = int.Parse(sIndividual[1]);
                this.ItemContainer.AddItemsFromData(item, iQty);
            }
        }
        // A saved DiggingIn or Underground leaves the chest as it is.
        if(mode == Mode.DiggingOut || mode == Mode.Out)
        {
            DigOut();
        }
    }

    static Mode ModeFromString(string s)
    {
        // This steps through the enum values by incrementing, so it relies on Underground being
        // the first value and DiggingIn the last.
        for (var mode = Mode.Underground; mode <= Mode.DiggingIn; mode++)
        {
            var m = mode.ToString();
            if (m == s)
            {
                return mode;
            }
        }
        return Mode.Underground;
    }
}
