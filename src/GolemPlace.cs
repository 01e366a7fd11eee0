public class GolemPlace : NPCPlace
{
    //refresh wywoływany jest przy przywracaniu danego npc i aktywacji itp obiektu
    protected override void Refresh()
    {
        base.Refresh();

        //jeżeli golem nie rozmawia, to ustaw mu stróżowanie punktu lokalizacji
        if (_npc.GetComponent<AINPC>().SpecialState != AINPC.SpecialStates.AtTheBar)
            _npc.GetComponent<AINPC>().SetupGuard(transform, 5f);

    }
}
