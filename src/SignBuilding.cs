/*
 * Saves a sign's text and colour ID as text|colorID, writing Empty when the text is blank. On load
 * it splits on | to restore both, turning Empty back into blank text.
 */
using UnityEngine;

public class SignBuilding : Building
{
    [SerializeField] private SignText m_SignText;
    public override string GiveAdditionalInfoForSave()
    {
        //Check if we have text to save
        string save = "";
        if (m_SignText.GetText().Length == 0)
        {
            save = "Empty";
        }
        else
        {
            save = m_SignText.GetText();
        }

        save += "|" + m_SignText.GetColorID();

        return save;
    }
    public override void LoadAdditionalInfoFromSave(string info)
    {
        base.LoadAdditionalInfoFromSave(info);
        string[] prot = info.Split('|');
        if (prot[0] == "Empty")
        {
            m_SignText.SetText("");
        }
        else
        {
            m_SignText.SetText(prot[0]);
        }
        m_SignText.SetColor(int.Parse(prot[1]));

    }
}
