// Stand-in for the MicroSplat terrain shader package: the per-texture property data (a table of colours it
// keeps for real) and the terrain component with its sync of all terrains.
using UnityEngine;

/// <summary>Properties of each terrain texture: a table of colours by texture index and channel.</summary>
public class MicroSplatPropData : ScriptableObject
{
	public const int TextureCount = 32;
	public const int ChannelCount = 16;

	[SerializeField] Color[] values = NewValues();

	static Color[] NewValues()
	{
		Color[] v = new Color[TextureCount * ChannelCount];
		for (int i = 0; i < v.Length; i++) v[i] = Color.white;
		return v;
	}

	public Color GetValue(int textureIndex, int channel)
	{
		return values[textureIndex * ChannelCount + channel];
	}

	public void SetValue(int textureIndex, int channel, Color value)
	{
		values[textureIndex * ChannelCount + channel] = value;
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
