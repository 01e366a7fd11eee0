/*
 * Caches the player's RepairActivity component at Start; the class also receives pointer-down
 * events from the event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BackButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
{
	private RepairActivity _repairActivity;

	private void Start()
	{
		_repairActivity = Player.Instance.GetComponent<RepairActivity>();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}
}
