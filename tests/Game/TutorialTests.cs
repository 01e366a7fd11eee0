using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
	// The tutorial's panel with a layout per step, and the manager that runs the steps.
	static TutorialGUI TutorialPanel(params string[] layouts)
	{
		var go = new GameObject("TutorialGUI");
		go.SetActive(false);
		foreach (string name in layouts)
		{
			var layout = new GameObject(name).AddComponent<TutorialLayout>();
			layout.transform.SetParent(go.transform, false);
			SceneData.Set(layout, "_animators", new List<Animator>());
		}
		var panel = MarketTests.Filled(go.AddComponent<TutorialGUI>());
		go.SetActive(true);
		new GameObject("TutorialManager").AddComponent<TutorialManager>();
		return panel;
	}

	// The knowledge base window as the scene holds it, with its topics' slides as resources.
	static GUIKnowledgeBase KnowledgeBase(params string[] topics)
	{
		foreach (string topic in topics)
			Engine.RegisterResource("KnowledgeBase/" + topic, SceneData.CreateAsset<KnowledgeBaseData>(topic, d => SceneData.Set(d, "m_SlideImages", new Texture2D[1])));
		var button = SceneData.CreatePrefab("TopicButton");
		button.AddComponent<RectTransform>();
		button.AddComponent<Button>();
		new GameObject("Title").AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform, false);
		var go = new GameObject("KnowledgeBase");
		go.SetActive(false);
		go.AddComponent<CanvasGroup>();
		go.AddComponent<ControllerNavigation>();
		var window = MarketTests.Filled(go.AddComponent<GUIKnowledgeBase>());
		MarketTests.Filled((TutorialLayoutSlides)SceneData.Get(window, "m_SlideLayout"));
		SceneData.Set(window, "m_ListButtonPrefab", button);
		window.Init();
		return window;
	}

	// The steps run in turn: the welcome screen waits its reading time, then any key moves on to
	// looking around, whose layout and objective show. A topic of the knowledge base opens the first
	// time a job meets it, stopping time, and is known from then on; it does not open again.
	[Fact]
	public void StepsAdvanceOnTheirEventsAndTopicsUnlock()
	{
		GameScene.Open();
		GameScene.Player.gameObject.SetActive(false);
		GameScene.Player.gameObject.AddComponent<InputBasedMovementController>().enabled = false;
		GameScene.Player.gameObject.SetActive(true);
		TutorialGUI panel = TutorialPanel("WelcomeScreen", "Mouse");
		GameScene.Frames(1);
		var steps = new Queue<TutorialManager.TutorialConditionInfo>();
		steps.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(WelcomeScreenCondition)));
		steps.Enqueue(new TutorialManager.TutorialConditionInfo(typeof(MouseCondition)));
		TutorialManager.Instance.CreateConditionsQueue(steps);
		GameScene.Frames(60);
		Transform welcome = panel.transform.Find("WelcomeScreen"), mouse = panel.transform.Find("Mouse");
		Input.TapKey(KeyCode.Return);
		GameScene.Frames(1);
		Assert.True(welcome.gameObject.activeSelf);
		GameScene.Frames(90);
		Input.TapKey(KeyCode.Return);
		GameScene.Frames(2);
		Assert.False(welcome.gameObject.activeSelf);
		Assert.True(mouse.gameObject.activeSelf);
		Assert.Equal("?Tutorial_objective_look_around?", ((TextMeshProUGUI)SceneData.Get(panel, "_currentObjectiveText")).text);

		GUIKnowledgeBase knowledge = KnowledgeBase("Welcome", "Workshop");
		Assert.False(knowledge.HasShownTopic("Workshop"));
		knowledge.TryToShowTopic("Workshop");
		Assert.True(knowledge.IsOpened);
		Assert.True(knowledge.HasShownTopic("Workshop"));
		Assert.Equal(0f, Time.timeScale);
		knowledge.Close();
		knowledge.TryToShowTopic("Workshop");
		Assert.False(knowledge.IsOpened);
		Assert.Empty(Engine.Exceptions);
	}
}
