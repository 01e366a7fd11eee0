/*
 * Tracks blown-up objects for a destruction quest. Without a target position, it needs at least
 * the configured numbers of objects whose names contain "Tank" and "Ruined_House". With a target
 * position set, only destruction near that point matters, and the counts are ignored for
 * completion and hidden from the stats. SetStarted seeds the counts and the target flag from
 * BombDestructibleManager, so earlier destruction also counts. Progress is saved as three fields
 * after the base save data.
 */
using UnityEngine;

using UnityEngine.UI;



public class QuestDestruction : Quest

{

    [SerializeField]

    private int m_iTanksToDestroy = 2;

    [SerializeField]

    private int m_iHousesToDestroy = 2;

    [SerializeField]

    private Transform m_tTargetHousePos;



    private int m_iTanksDestroyed;

    private int m_iHousesDestroyed;



    private bool m_bTargetDestroyed;



    public override void OnObjectBlownUp(GameObject go)

    {

        base.OnObjectBlownUp(go);



        // Matching is by name substring, so suffixed copies also count, and a name containing both
        // strings counts only as a tank.
        if(go.name.Contains("Tank"))

        {

            m_iTanksDestroyed++;

        }

        else if(go.name.Contains("Ruined_House"))

        {

            m_iHousesDestroyed++;

        }



        if(m_tTargetHousePos != null)

        {

            // Blast events use a 3-unit radius around the target, while SetStarted checks 4 units.
            if(Vector3.Distance(m_tTargetHousePos.position, go.transform.position) < 3.0f)

            {

                m_bTargetDestroyed = true;

            }

        }



        CheckForCompletion();

    }



    void CheckForCompletion()

    {

        bool bComplete = m_iTanksDestroyed >= m_iTanksToDestroy && m_iHousesDestroyed >= m_iHousesToDestroy;



        if (m_tTargetHousePos != null) 

        {

            bComplete = m_bTargetDestroyed;

        }



        SetCompleted(bComplete);

    }



    public override string GetStats()

    {

        string stats = "";



        if(m_tTargetHousePos == null)

        {

            stats += LocalizedTexts.Get("TankWrecks") + "  " + m_iTanksDestroyed + " / " + m_iTanksToDestroy + "\n";

            stats += LocalizedTexts.Get("RuinedHouses") + "  " + m_iHousesDestroyed + " / " + m_iHousesToDestroy + "\n";

        }

        

        return stats;

    }



    

    #region SAVE/LOAD



    public override string GetSaveData()

    {

        string saveData = base.GetSaveData() + ":";

        saveData += m_iTanksDestroyed + ":" + m_iHousesDestroyed + ":" + (m_bTargetDestroyed ? "1" : "0");



        return saveData;

    }



    public override void SetupFromData(string data)

    {

        base.SetupFromData(data);



        string[] vals = data.Split(':');

        m_iTanksDestroyed = int.Parse(vals[7]);

        m_iHousesDestroyed = int.Parse(vals[8]);

        if(vals.Length > 9)

        {

            // The flag field is optional so shorter saves still load; when it is absent, the flag
            // is left unchanged.
            m_bTargetDestroyed = int.Parse(vals[9]) == 1;

        }

    }

    #endregion



    public override void SetStarted()

    {

        base.SetStarted();



        m_iTanksDestroyed = BombDestructibleManager.Instance.GetDestroyedCount("Tank");

        m_iHousesDestroyed = BombDestructibleManager.Instance.GetDestroyedCount("Ruined_House");



        if(m_tTargetHousePos != null)

        {

            m_bTargetDestroyed = BombDestructibleManager.Instance.IsAnythingInRadiusDestroyed(m_tTargetHousePos.position, 4.0f);

        }



        CheckForCompletion();

    }

}
