using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Michsky.UI.Dark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

// The stand-in keyboard and mouse: one command a line.
//   frames N          run N frames
//   key NAME          press a key (a KeyCode name) for one frame
//   click PATH        click the object at a hierarchy path, e.g. Preloader/Canvas/MainMenu/Home/NewGame
//   hover PATH        move the mouse onto the object at PATH
//   hold PATH N       press the mouse on the object, hold it N frames, release
//   set PATH VALUE    drag the slider at PATH to VALUE
//   show PATH         print what is shown under PATH (active objects, texts, values)
//   quit              end the input
public static class Commands
{
	public static bool Run(string line)
	{
		// The path may hold spaces (dropdown items are named by their texts); a number comes last.
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
			return true;
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		int last = arg.LastIndexOf(' ');
		string path = last < 0 ? arg : arg.Substring(0, last).Trim();
		string number = last < 0 ? "" : arg.Substring(last + 1);
		switch (command)
		{
			case "frames": Engine.Run(arg.Length > 0 ? int.Parse(arg) : 1); return true;
			case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); return true;
			case "click": Click(arg); return true;
			case "hover": Hover(arg); return true;
			case "hold": Hold(path, int.Parse(number)); return true;
			case "set": SetSlider(path, float.Parse(number, CultureInfo.InvariantCulture)); return true;
			case "show": Console.Write(Show(arg)); return true;
			case "quit": Application.Quit(); return true;
		}
		return false;
	}

	public static void Key(KeyCode key)
	{
		Input.TapKey(key);
		Engine.Frame();
	}

	// A click as the input module makes it: enter, down, up and click on the object or its parents.
	public static void Click(string path)
	{
		UiPointer.Click(Shown(path));
		Engine.Frame();
	}

	public static void Hover(string path)
	{
		UiPointer.Enter(Shown(path));
		Engine.Frame();
	}

	public static void Hold(string path, int frames)
	{
		var go = Shown(path);
		var data = Pointer(go);
		UiPointer.Enter(go);
		var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
		Engine.Run(frames);
		if (pressed != null)
			ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
		Engine.Frame();
	}

	public static void SetSlider(string path, float value)
	{
		Shown(path).GetComponent<Slider>().value = value;
		Engine.Frame();
	}

	public static string Show(string path)
	{
		var go = TitleScene.Find(path);
		if (go == null)
			return path + ": not found\n";
		var text = new StringBuilder();
		Show(go.transform, path, text);
		return text.ToString();
	}

	static void Show(Transform t, string path, StringBuilder text)
	{
		if (!t.gameObject.activeInHierarchy)
			return;
		string value = null;
		var menu = t.GetComponent<GUIMainMenu>();
		if (menu != null) value = "[showing panel " + menu.panels[menu.currentPanelIndex].name + "]";
		else if (t.GetComponent<Text>() != null) value = "\"" + t.GetComponent<Text>().text + "\"";
		else if (t.GetComponent<TextMeshProUGUI>() != null) value = "\"" + t.GetComponent<TextMeshProUGUI>().text + "\"";
		else if (t.GetComponent<Slider>() != null) value = "= " + t.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture);
		else if (t.GetComponent<SwitchManager>() != null) value = t.GetComponent<SwitchManager>().isOn ? "[on]" : "[off]";
		else if (t.GetComponent<CustomDropdown>() != null) value = "[" + t.GetComponent<CustomDropdown>().selectedText.text + "]";
		else if (t.GetComponent<Button>() != null) value = "(button)";
		else if (t.GetComponent<Image>() != null) value = "(image, alpha " + t.GetComponent<Image>().color.a.ToString("0.##", CultureInfo.InvariantCulture) + ")";
		text.Append(path).Append(value != null ? " " + value : "").Append('\n');
		// A closed dropdown hides its items; the menu shows one of its panels (its animations fade the others out).
		var dropdown = t.GetComponent<CustomDropdown>();
		for (int i = 0; i < t.childCount; i++)
		{
			var child = t.GetChild(i);
			if (dropdown != null && !dropdown.IsOn() && child == dropdown.itemParent)
				continue;
			if (menu != null && menu.panels.Contains(child.gameObject) && menu.panels.IndexOf(child.gameObject) != menu.currentPanelIndex)
				continue;
			Show(child, path + "/" + child.name, text);
		}
	}

	// Only what is on screen can be clicked.
	static GameObject Shown(string path)
	{
		var go = TitleScene.Find(path);
		if (go == null)
			throw new ArgumentException(path + ": not found");
		if (!go.activeInHierarchy)
			throw new ArgumentException(path + ": not shown");
		return go;
	}

	// A press of the left button over the object: the objects under the pointer are it and its parents.
	static PointerEventData Pointer(GameObject go)
	{
		var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
		for (var t = go.transform; t != null; t = t.parent)
			data.hovered.Add(t.gameObject);
		return data;
	}
}
