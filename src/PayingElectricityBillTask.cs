/*
 * Pays electricity for each active PlotArea under PlotAreaManager's GameObject, one at a time
 * through the GUI map's PayElectricity.
 */
using UnityEngine;


public class PayingElectricityBillTask : TaskWife
{
    protected override string _nameOfTask => "Wife_Paid_Electricity";


    public override void CompleteTask()
    {
        PlotAreaManager plotAreaManager = PlotAreaManager.Instance;
        GUIMap map = GUIManager.Instance.Map;

        foreach (var plot in plotAreaManager.gameObject.GetComponentsInChildren<PlotArea>())
        {
            map.PayElectricity(plot);
        }
    }
}
