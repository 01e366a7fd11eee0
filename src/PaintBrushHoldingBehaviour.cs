/*
 * Mirrors paint progress on the shared bar: each OnPaint shows the Paintable's progress and keeps
 * the bar up for two seconds while below 1, fading it at once when finished; Update counts that
 * timer down and then fades the bar.
 */
using UnityEngine;

public class PaintBrushHoldingBehaviour : ItemHoldingBehaviour
{
	private GUIProgressBar _guiProgressBar;

	private float m_fSustainProgressUITimer;

	private void Start()
	{
		_guiProgressBar = GUIProgressBar.Instance;
	}

	private void OnDestroy()
	{
		if (_guiProgressBar)
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
		}
	}

	public override void Update()
	{
		base.Update();
		if (!(m_fSustainProgressUITimer > 0f))
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
			return;
		}
		m_fSustainProgressUITimer -= Time.deltaTime;
		_guiProgressBar.ProgressMode = GUIProgressBar.Mode.Stay;
	}

	public void OnPaint(Paintable p)
	{
		if (p.GetProgress() >= 1f)
		{
			_guiProgressBar.ProgressMode = GUIProgressBar.Mode.FadeOut;
			m_fSustainProgressUITimer = 0f;
		}
		else
		{
			m_fSustainProgressUITimer = 2f;
		}
		_guiProgressBar.SetAmount(p.GetProgress());
	}
}
