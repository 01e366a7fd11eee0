/*
 * Activity that opens the market GUI when started and marks the board as checked by the player. It
 * ends itself as soon as CheckForAdditionalCancel reports a cancel.
 */
using UnityEngine;

public class WatchMarketBoardActivity : Activity
{
    private GUIMarket _guiMarket;

    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);

        _guiMarket = _guiManager.GUIMarket;
        _guiMarket.Open();

        MarketManager.Instance.SetPlayerCheckedBoard = true;
    }
    private void Update()
    {
        if (CheckForAdditionalCancel())
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();

        // Removes this component once the base class has ended the activity.
        Destroy(this);
    }
}
