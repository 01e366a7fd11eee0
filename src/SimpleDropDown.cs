/*
 * A button toggles a dropdown object, which must be assigned through SetDropDownField before Start
 * because Start hides it first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleDropDown : MonoBehaviour
{
    [SerializeField] private Button _button;
    private GameObject _dropDownField;

    public GameObject SetDropDownField { set => _dropDownField = value; }

    private void Start()
    {
        _dropDownField.SetActive(false);

        _button.onClick.AddListener(() =>
        {
            _dropDownField.SetActive(!_dropDownField.activeSelf);
        });
    }
}
