// Stand-in for the MicroSplat terrain shader package: the per-texture property data (a table of colours it
// keeps for real) and the terrain component with its sync of all terrains.
using UnityEngine;

/// <summary>Properties of the terrain textures: a table of 32 x 32 colours, read at (x, y) as values[y * 32 + x].</summary>
public class MicroSplatPropData : ScriptableObject
{
	public const int Size = 32;

	[SerializeField] Color[] values = NewValues();

	static Color[] NewValues()
	{
		Color[] v = new Color[Size * Size];
		for (int i = 0; i < v.Length; i++) v[i] = Color.white;
		return v;
	}

	public Color GetValue(int x, int y)
	{
		return values[y * Size + x];
	}

	public void SetValue(int x, int y, Color value)
	{
		values[y * Size + x] = value;
	}
}

public class MicroSplatObject : MonoBehaviour
{
	/// <summary>Times all terrains were synced with their data.</summary>
	public static int SyncCount { get; private set; }

	/// <summary>Makes every terrain take up its changed data (nothing is drawn here).</summary>
	public static void SyncAll()
	{
		SyncCount++;
	}
}
