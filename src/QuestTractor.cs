//Check if tractor is fueled and then driven
public class QuestTractor : Quest
{
    /// <summary>
    /// The two flags are set independently, so fueling and driving may happen in either order; no
    /// event clears them.
    /// </summary>
    private bool m_bFueled = false, m_bDriven = false;

    public override void OnEvent(Event e)
    {
        base.OnEvent(e);

        if (e == Event.TractorFueled)
        {
            m_bFueled = true;
        }
        else if (e == Event.TractorDriven)
        {
            m_bDriven = true;
        }

        if (m_bDriven && m_bFueled)
        {
            SetCompleted(true);
        }
    }

    //Additional Data Fields:
    //0: Fueled
    //1: Driven
    public override string GetSaveData()
    {
        // Appends fueled then driven, e.g. ":1:0" once fueled but not yet driven; SetupFromData
        // reads them back from indices 7 and 8.
        string data = base.GetSaveData() + ":";

        data +=
            (m_bFueled ? "1" : "0") + ":" +
            (m_bDriven ? "1" : "0");

        return data;
    }

    public override void SetupFromData(string data)
    {
        base.SetupFromData(data);

        string[] parts = data.Split(':');

        m_bFueled = parts[7] == "1";
        m_bDriven = parts[8] == "1";
    }

}
