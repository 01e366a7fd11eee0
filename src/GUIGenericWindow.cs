/*
 * Controller-navigation window whose only behavior is back: when a main menu is assigned and the
 * panel index is not -1, it animates to that panel and returns true; otherwise it returns false.
 */
using UnityEngine;

public class GUIGenericWindow : MonoBehaviour, IControllerNavigationWindow
{
    [SerializeField] private GUIMainMenu m_MainMenu;
    [SerializeField] private int m_iMainMenuPanelToShow;
    public bool OnBackAction()
    {
        
        if ( m_MainMenu && ( m_iMainMenuPanelToShow != -1 ) )
        {
            m_MainMenu.PanelAnim( m_iMainMenuPanelToShow );
            return true;
        }

        return false;
    }

    public void OnActivated()
    {
        
    }

    public void OnDeactivated()
    {
        
    }

    public void OnReactivated()
    {
        
    }

    public GUIItemSlot OnItemTransferAttempt(GUIItemSlot sourceSlot)
    {
        return null;
    }
}
