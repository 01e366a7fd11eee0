/*
 * Runs while the player names an animal. On start it locks the other GUI, holds the animal still,
 * stops player movement and opens the naming window. EndActivity undoes each of these, closes all
 * windows and removes this component. It can be reached through the Escape key or the controller
 * cancel event.
 */
using UnityEngine;

public class GiveNameAnimalActivity : Activity
{
    private AIAnimal2_0 _ai = null;
    private InputBasedMovementController _input = null;
    public override void StartActivity(Interaction interaction)
    {
        base.StartActivity(interaction);
        _input = GetComponent<InputBasedMovementController>();
        // The interaction target must carry AIAnimal2_0, because IsStayStill is set on it here and
        // cleared again in EndActivity.
        _ai = interaction.InteractionTarget.gameObject.GetComponent<AIAnimal2_0>();
        _guiManager = GUIManager.Instance;

        LockAllOtherGUI(true);

        _ai.IsStayStill = true;//设置为站着不动
        _guiManager.OpenGUIGiveNameAnimal(_ai);//打开显示动物名字的面板

        this.InputBasedMovementController.ForceStopMovement = true;//强制停住

        ControllerSupport.Instance.OnCancelActionEvent += EndActivity;

    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            EndActivity();
        }
    }

    public override void EndActivity()
    {
        base.EndActivity();
        LockAllOtherGUI(false);//解锁其他UI
        this.InputBasedMovementController.ForceStopMovement = false;//取消强制停住
        _ai.IsStayStill = false;//取消动物站着不动的状态
        _guiManager.CloseAllWindows();//关闭所有面板

        if (ControllerSupport.Instance)
        {
            // Unsubscribing keeps the cancel event from calling into this component after Destroy
            // below.
            ControllerSupport.Instance.OnCancelActionEvent -= EndActivity;
        }

        Destroy(this);
    }
}
