/*
 * Forwards an animation event to m_Target by sending the event name as a message, and does nothing
 * if no method there has that name.
 */
using UnityEngine;

//=============================================
public class AnimationEventHelper : MonoBehaviour
{
	[SerializeField] GameObject                             m_Target = null;
	
    //=============================================
    public void OnAnimEvent(string sEventName)
	//=============================================
    {
		m_Target.SendMessage(sEventName, SendMessageOptions.DontRequireReceiver);
    }
}
