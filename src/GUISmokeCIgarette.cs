/*
 * After MakeBlackIn, fades an image from opaque black to transparent at 0.3 per second, taking
 * about 3.3 seconds, then optionally deactivates the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISmokeCIgarette : GUIWindow
{
	[SerializeField]	private Image _blackIN;
	private const float _speedBlackIn = .3f;
	private float _lerpValue;
	private bool _goIn;

	private bool _turnOffAfterBlackIn;
	private void Update()
	{

		if (_goIn)
		{
			// The check runs before the increment, so the window reacts one frame after the value
			// reaches 1. Without turnOff it stays active with a transparent image.
			if (_lerpValue == 1f)
			{
				_goIn = false;

				gameObject.SetActive(!_turnOffAfterBlackIn);
			}
			_lerpValue += Time.deltaTime * _speedBlackIn;
			_lerpValue = Mathf.Clamp01(_lerpValue);
		}
		_blackIN.color = Color.Lerp(Color.black, new Color(0f, 0f, 0f, 0f), _lerpValue);
	}

	public void MakeBlackIn(bool turnOff = false)
	{
		gameObject.SetActive(true);
		_blackIN.color = Color.black;
		_goIn = true;
		_lerpValue = 0f;
		_turnOffAfterBlackIn = turnOff;
	}
}
