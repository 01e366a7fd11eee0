/*
 * Places the trap tooltip and sets its title and description codes; with no controller active it
 * follows the mouse each frame, and otherwise SetAt places it.
 */
using UnityEngine;

public class GUITrapInfo : MonoBehaviour
{
    [SerializeField] private TextCodeToLabel _title;
    [SerializeField] private TextCodeToLabel _description;

    /// <summary>
    /// Update and SetAt both add this offset: 15 units right and 5 down.
    /// </summary>
    Vector3 _offset = new Vector3(15f, -5f, 0);

    private void Update()
    {
        //not active using controller
        if (!ControllerSupport.Instance.IsActive())
        {
            transform.position = Input.mousePosition + _offset;
        }
    }

    public void SetTitle(string title)
    {
        _title.SetTextCode = title;
    }

    public void SetDescription(string description)
    {
        _description.SetTextCode = description;
        _description.ReloadLanguage();
    }

    public void SetAt(Vector3 vPos)
    {
        transform.position = vPos + _offset;
    }
}
