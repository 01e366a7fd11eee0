using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// What a look offers, and the activity the choice starts and ends.
public class InteractionTests
{
	static string[] Offered(GameObject looked)
	{
		GUIInteractions.Instance.SetInteractions(looked);
		return GUIInteractions.Instance.CurrentInteractions.Select(i => i.Name).ToArray();
	}

	static void Choose(int index)
	{
		GUIInteractions gui = GUIInteractions.Instance;
		gui.OnInteractionSelected(gui.CurrentInteractions[index]);
	}

	// The bed with its entrance, and what sleeping goes through beyond the common scene: the window
	// that asks how long and the dream hints.
	static Bed NewBed()
	{
		var bed = new GameObject("Bed").AddComponent<Bed>();
		var entrance = new GameObject("Entrance");
		entrance.transform.SetParent(bed.transform, false);
		SceneData.Set(bed, "_entrancePositionMarker", entrance.transform);

		var window = new GameObject("SleepWait");
		window.SetActive(false);
		var timer = window.AddComponent<GUISleepWaitTimer>();
		SceneData.Set(timer, "m_uiHours", new GameObject("Hours").AddComponent<TextMeshProUGUI>());
		var slider = new GameObject("Slider").AddComponent<Slider>();
		slider.minValue = 1f;
		slider.maxValue = 24f;
		SceneData.AddListener(slider.onValueChanged, _ => timer.OnSliderValue(slider));
		SceneData.Set(timer, "m_uiTimerSlider", slider);
		SceneData.Set(timer, "m_uiSleepInfo", new GameObject("SleepInfo"));
		SceneData.Set(timer, "m_uiWaitInfo", new GameObject("WaitInfo"));
		SceneData.Set(GUIManager.Instance, "_guiSleepWaitWindow", timer);

		// The introduction days are over: their directors sleep.
		var days = new GameObject("Days");
		days.SetActive(false);
		SceneData.Set(GameManager.Instance, "_day01", days.AddComponent<FirstDayDirector>());
		SceneData.Set(GameManager.Instance, "_day02", days.AddComponent<SecondDayDirector>());

		var physiologyBars = new GameObject("PhysiologyAndHealth");
		physiologyBars.SetActive(false);
		SceneData.Set(physiologyBars.AddComponent<GUIPhysiology>(), "m_DreamHints", new TextMeshProUGUI[0]);
		SceneData.Set(GUIManager.Instance, "_guiPhysiologyAndHealth", physiologyBars);

		// The ragdoll that a teleport moves and the walking wakes with, and the effect the asleep camera
		// controller would have found on waking.
		GameScene.Ragdoll();
		SceneData.Set(CameraController.Instance, "_cameraDollyEffect", CameraController.Instance.gameObject.AddComponent<CameraDollyEffect>());
		return bed;
	}

	[Fact]
	public void LookChooseSleepAndGetUp()
	{
		GameScene.Open();
		var apple = GameScene.NewItem(GameScene.Kind("Apple", d => { SceneData.Set(d, "_isConsumable", true); SceneData.Set(d, "_isEquipable", false); }));
		Bed bed = NewBed();
		GameScene.Frames(1);

		Assert.Equal(new[] { "Pick", "Consume" }, Offered(apple.gameObject));
		Assert.Equal(new[] { "Sleep" }, Offered(bed.gameObject));
		Choose(0);
		var sleeping = Assert.IsType<SleepingActivity>(GameScene.Player.CurrentActivity);
		GUISleepWaitTimer window = GUIManager.Instance.GUISleepWaitWindow;
		Assert.True(window.IsOpened);

		((Slider)SceneData.Get(window, "m_uiTimerSlider")).value = 2f;
		window.OnAccept();
		Assert.True(sleeping.WentSleeping);
		System.DateTime fellAsleep = GameScene.Time.CurrentDate;
		GameScene.Frames(600);
		Assert.False(GameScene.Player.CurrentActivity);
		Assert.True(GameScene.Time.CurrentDate >= fellAsleep.AddHours(2));

		// A bed with a reason not to sleep: the player says it and no activity stays.
		bed.MakeReasonCantSleep("Bed_NotYours");
		Offered(bed.gameObject);
		Choose(0);
		GameScene.Frames(1);
		Assert.False(GameScene.Player.CurrentActivity);
		Assert.Equal(LocalizedTexts.Get("Bed_NotYours"), GameScene.Said);
	}
}
