/*
 * Lets the player type a personal name for an animal. Init must run before Open or Confirm,
 * because it stores the animal, loads its current name into the field and fetches the player's
 * naming activity. Open hooks controller confirm and cancel, locks controller input checking and
 * focuses the field after a delay; Close undoes the hooks and the lock. Confirm, from the Enter
 * key or the controller, strips some characters, writes the name and ends the activity.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIGiveNameAnimal : GUIWindow
{
    [SerializeField]
    private TMP_InputField _textMeshProInput;

    private AIAnimal2_0 _ai;
    private GiveNameAnimalActivity _activity;

    public void Init(AIAnimal2_0 ai)
    {
        _ai = ai;
        _textMeshProInput.text = _ai.GetPersonalName;
        _activity = Player.Instance.GetComponent<GiveNameAnimalActivity>();

    }

    public override void Open()
    {
        base.Open();

        ControllerSupport.Instance.OnConfirmActionEvent += Confirm;
        ControllerSupport.Instance.OnCancelActionEvent += OnGamepadCancel;
        ControllerSupport.Instance.LockIputChecking(true);

        nl.OnActivated();

        // Invoke finds the method by its string name, so renaming SelectInputField silently stops
        // it. The field is focused 0.3 seconds after opening, not at once.
        Invoke("SelectInputField", 0.3f);


    }

    public override void Close()
    {
        base.Close();

        // Unity's bool test on the singleton is false when it is missing or destroyed, so
        // unsubscribing is skipped then.
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.OnConfirmActionEvent -= Confirm;
            ControllerSupport.Instance.OnCancelActionEvent -= OnGamepadCancel;
            ControllerSupport.Instance.LockIputChecking(false);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Confirm();
        }
    }

    public void Cancel()
    {
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.LockIputChecking(false);
        }
        _activity.EndActivity();
    }

    public void Confirm()
    {
        string input = _textMeshProInput.text;
        // Every occurrence of each of the six characters ^ ; | & > < is removed. For example,
        // "Rex<3" becomes "Rex3". An empty field sets an empty name.
        input = input.Replace("^", "");
        input = input.Replace(";", "");
        input = input.Replace("|", "");
        input = input.Replace("&", "");
        input = input.Replace(">", "");
        input = input.Replace("<", "");


        _ai.SetPersonalName = input;
        _activity.EndActivity();
        if (ControllerSupport.Instance)
        {
            ControllerSupport.Instance.LockIputChecking(false);
        }
    }

    /// <summary>
    /// This only closes the window, which also releases the controller lock. Unlike Cancel, it does
    /// not end the naming activity.
    /// </summary>
    private void OnGamepadCancel()
    {
        Close();
    }

    public void SelectInputField()
    {
        if (EventSystem.current)
        {
            // Clearing the selection first means Select acts even when the field is already the
            // selected object.
            EventSystem.current.SetSelectedGameObject(null);
        }
        _textMeshProInput.Select();
    }

}
