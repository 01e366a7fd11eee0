/*
 * Shows one market product in a UI row: the icon and localized name from an ItemData, the price
 * with one or two trend arrows, and a player-impact bar. A negative arrow index points the arrows
 * down in red on a red background. Zero or a positive index points them up in green.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketLabel : MonoBehaviour
{
	[SerializeField]
	private Image _icon;

	[SerializeField]
	private Image _background;

	[SerializeField]
	private TextCodeToLabel _nameOfProduct;

	[SerializeField]
	private TextMeshProUGUI _price;

	[SerializeField]
	private Image[] _arrows;

	[SerializeField]
	private RectTransform[] _arrowRects;

	[SerializeField]
	private Image _progress;

	[SerializeField]
	private Image _bar;

	private Quaternion _rotationUp = Quaternion.Euler(0f, 0f, -90f);

	private Quaternion _rotationDown = Quaternion.Euler(0f, 0f, 90f);

	private Color _backgroundGreen = new Color(0f, 0.7f, 0f, 0.4f);

	private Color _backgroundRed = new Color(0.7f, 0f, 0f, 0.4f);

	private Color _arrowGreenColor1 = new Color(0f, 1f, 0f, 1f);

	private Color _arrowGreenColor2 = new Color(0f, 0.8f, 0f, 1f);

	private Color _arrowRedColor1 = new Color(1f, 0f, 0f, 1f);

	private Color _arrowRedColor2 = new Color(0.8f, 0f, 0f, 1f);

	private ItemData _itemData;

	public ItemData GetItemData => _itemData;

	public void SetWithItemData(ItemData id)
	{
		_icon.sprite = id.Icon;
		_nameOfProduct.SetTextCode = id.Name;
		_nameOfProduct.ReloadLanguage();
		_itemData = id;
	}

	public void SetupPrice(int price, int arrowIndex)
	{
		_price.text = price.ToString();
		// A magnitude of 2 shows both arrows and 1 hides the second; 0 or any other value leaves
		// arrow visibility as it was but still applies the styling of its sign.
		if (arrowIndex < 0)
		{
			if (arrowIndex == -2)
			{
				_arrows[0].gameObject.SetActive(true);
				_arrows[1].gameObject.SetActive(true);
			}
			else if (arrowIndex == -1)
			{
				_arrows[1].gameObject.SetActive(false);
			}
			_arrowRects[0].rotation = _rotationDown;
			_arrowRects[1].rotation = _rotationDown;
			// The second arrow sits 13 units below the first for a fall and 13 above for a rise,
			// so the pair stacks in the arrow's direction.
			_arrowRects[1].localPosition = new Vector3(_arrowRects[1].localPosition.x, -13f, _arrowRects[1].localPosition.z);
			_arrows[0].color = _arrowRedColor1;
			_arrows[1].color = _arrowRedColor2;
			_background.color = _backgroundRed;
		}
		else
		{
			if (arrowIndex == 2)
			{
				_arrows[0].gameObject.SetActive(true);
				_arrows[1].gameObject.SetActive(true);
			}
			else if (arrowIndex == 1)
			{
				_arrows[1].gameObject.SetActive(false);
			}
			_arrowRects[0].rotation = _rotationUp;
			_arrowRects[1].rotation = _rotationUp;
			_arrowRects[1].localPosition = new Vector3(_arrowRects[1].localPosition.x, 13f, _arrowRects[1].localPosition.z);
			_arrows[0].color = _arrowGreenColor1;
			_arrows[1].color = _arrowGreenColor2;
			_background.color = _backgroundGreen;
		}
	}

	public void SetImpact(float impact)
	{
		// Zero or negative impact hides the bar. Above 0.75 it turns red, above 0.5 yellow,
		// otherwise white; e.g. 0.6 fills 60% of the bar in yellow.
		if (impact > 0f)
		{
			_bar.gameObject.SetActive(true);
			_progress.fillAmount = impact;
			if (impact > 0.75f)
			{
				_progress.color = new Color(0.8f, 0f, 0f, 1f);
			}
			else if (impact > 0.5f)
			{
				_progress.color = new Color(0.8f, 0.8f, 0f, 1f);
			}
			else
			{
				_progress.color = Color.white;
			}
		}
		else
		{
			_bar.gameObject.SetActive(false);
		}
	}
}
