// Stand-in for the Malbers Animations package: the input reader that feeds an animal from the player's keys.
// It holds its bindings; reading the keys is not simulated.
using System.Collections.Generic;
using UnityEngine;

namespace MalbersAnimations
{
	public enum InputType { Input, Key }

	/// <summary>One named input of the animal and how it is read.</summary>
	public class InputRow
	{
		public string name;
		public InputType type;
		public string input;
		public KeyCode key;

		public InputRow(string name) { this.name = name; input = name; }
	}

	/// <summary>A movement axis read from the input.</summary>
	public class InputAxis
	{
		public string name;
		public bool active = true;

		public InputAxis(string name) { this.name = name; }
	}

	public class MalbersInput : MonoBehaviour
	{
		public InputAxis Horizontal = new InputAxis("Horizontal");
		public List<InputRow> inputs = new List<InputRow>();

		/// <summary>The input of the given name, added when the animal has none of that name.</summary>
		public InputRow GetInput(string name)
		{
			foreach (InputRow row in inputs)
			{
				if (row.name == name) return row;
			}
			InputRow added = new InputRow(name);
			inputs.Add(added);
			return added;
		}
	}
}
