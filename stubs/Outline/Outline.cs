// Stand-in for the outline effect package (with the permanent flag and self-removal the game's copy has): the
// component that draws an outline around a mesh. Drawing is not simulated; an outline told to fade out removes
// itself when the fade time has passed.
using UnityEngine;

public class Outline : MonoBehaviour
{
	public enum Mode { OutlineAll }

	public Mode OutlineMode = Mode.OutlineAll;
	public Color OutlineColor = Color.white;
	public float OutlineWidth = 2f;

	bool m_Perma;
	bool m_AutoDestruct;
	float m_FadeTime;
	float m_FadeElapsed;

	/// <summary>True for an outline that stays (set by the game, never changed by the outline itself).</summary>
	public bool GetPerma { get { return m_Perma; } }
	public bool SetPerma { set { m_Perma = value; } }

	/// <summary>Times the materials were rebuilt from the settings.</summary>
	public int MaterialUpdates { get; private set; }

	public void ForceUpdateMaterials()
	{
		MaterialUpdates++;
	}

	/// <summary>Fades the outline out over the seconds given, then removes the component.</summary>
	public void FadeoutAndAutodestruct(float seconds)
	{
		m_AutoDestruct = true;
		m_FadeTime = seconds;
		m_FadeElapsed = 0f;
	}

	/// <summary>Stops a fade out begun by FadeoutAndAutodestruct.</summary>
	public void CancelAutoDestruct()
	{
		m_AutoDestruct = false;
		m_FadeElapsed = 0f;
	}

	void Update()
	{
		if (!m_AutoDestruct)
			return;
		m_FadeElapsed += Time.deltaTime;
		if (m_FadeElapsed >= m_FadeTime)
		{
			m_AutoDestruct = false;
			Destroy(this);
		}
	}
}
