/*
 * Runs a timing minigame in which a cursor and a holder slide across a bar. Each is placed by a
 * 0–1 value passed in from outside through SetCigaretteLerp and SetHolderLerp. Init records the
 * start positions and must run before Open, which restores those positions and resets the outcome
 * flags. In Roll mode each frame compares the two values: a gap above 0.2 fails, otherwise
 * progress grows until 5 sets Success. After a fail, a short timer runs down before FailEnd is
 * set. MassMake mode only moves the pieces and never sets an outcome itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIRollCigarette : GUIWindow
{
	public enum Mode
	{
		Roll,
		MassMake,
		_MAX
	}
	[SerializeField]	private RectTransform _holder;
	[SerializeField]	private RectTransform _cursor;
	[SerializeField]	private GameObject m_Hint_MassMake;
	private Image _cursorImage;
	private Vector2 _holderStartPos;
	private Vector2 _cursorStartPos;
	/// <summary>
	/// Open copies this delay into _failTimeLeft, so the 0.7 initializer below applies only before
	/// the first Open.
	/// </summary>
	private const float _failTimerLeft = .9f;
	private float _cursorLerpValue;
	private float _holderLerpValue;
	private float _progress;
	private const float _brakeDistance = .2f;
	private bool _fail;
	private Mode m_iMode = Mode.Roll;

	public bool FailEnd { get; private set; }
	public bool Success { get; private set; }
	public bool End => FailEnd || Success;
	public void SetMode(Mode m)
	{
		m_iMode = m;
		m_Hint_MassMake.SetActive(m == Mode.MassMake);
		if (m== Mode.Roll)
		{
			// SetHolderHeight sets the holder's horizontal size, so Roll gets an 80-unit-wide
			// holder and MassMake a 40-unit one.
			SetHolderHeight(80f);
		}
		else
		{
			SetHolderHeight(40f);
		}
	}

	private void Update()
	{
		if (!_fail)
		{
			// Lerping from the start x to its mirror -x makes 0 the start side and 1 the opposite
			// side. For example, a start x of -100 and a value of 0.5 gives 0.
			_cursor.anchoredPosition = new Vector2(Mathf.Lerp(_cursorStartPos.x, -_cursorStartPos.x, _cursorLerpValue), _cursor.anchoredPosition.y);
			_holder.anchoredPosition = new Vector2(Mathf.Lerp(_holderStartPos.x, -_holderStartPos.x, _holderLerpValue), _holder.anchoredPosition.y);

			var dist = Mathf.Abs(_cursorLerpValue - _holderLerpValue);
			// The cursor tints from black toward red as the gap nears the brake distance. A gap of
			// 0.1 is half red, and Color.Lerp clamps anything past 0.2 at full red.
			_cursorImage.color = Color.Lerp(Color.black, Color.red, dist / _brakeDistance);

			if (m_iMode == Mode.Roll)
			{
				if (dist > _brakeDistance)
				{
					_fail = true;
				}
				else
				{
					// Progress per second is 2 minus the combo multiplier. With the default 1 it
					// reaches 5 after five seconds in range, with 1.5 it takes ten seconds, and
					// with 2 or more it never grows.
					_progress += Time.deltaTime * (2f - _comboMulti);
				}
				if (_progress >= 5f)
				{
					// Update keeps running after Success, and End reports either outcome.
					Success = true;
				}
			}

		}
		else
		{
			_failTimeLeft -= Time.deltaTime;
			if (_failTimeLeft < 0)
			{
				FailEnd = true;
			}
		}
	}

	public override void Init()
	{
		base.Init();
		_holderStartPos = _holder.anchoredPosition;
		_cursorStartPos = _cursor.anchoredPosition;
		_cursorImage = _cursor.GetComponent<Image>();
	}
	public override void Open()
	{
		base.Open();
		_holder.anchoredPosition = _holderStartPos;
		_cursor.anchoredPosition = _cursorStartPos;
		FailEnd = false;
		Success = false;
		_fail = false;
		_progress = 0;
		_failTimeLeft = _failTimerLeft;
	}
	public void SetCigaretteLerp(float f)
	{
		_cursorLerpValue = f;
		// Clamping pins out-of-range inputs to the ends of the bar.
		_cursorLerpValue = Mathf.Clamp01(_cursorLerpValue);
	}
	public void SetHolderLerp(float f)
	{
		_holderLerpValue = f;
		_holderLerpValue = Mathf.Clamp01(_holderLerpValue);

	}

	public void SetComboMulti(float f)
	{
		_comboMulti = f;
	}
	public void SetHolderHeight(float fH)
	{
		_holder.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fH);
	}
	private float _failTimeLeft = .7f;
	private float _comboMulti = 1f;
}
