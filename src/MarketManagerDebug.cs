using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug table; child i of the list must match product i, each with at least six Text children.
/// </summary>
public class MarketManagerDebug : MonoBehaviour
{
	private List<ProductData> _products = new List<ProductData>();

	[SerializeField]
	private GameObject _elePref;

	[SerializeField]
	private Transform _listTransform;

	[SerializeField]
	private Text _seasonText;

	private int[] _peaksCounters;

	public void IncjectData(List<ProductData> prod)
	{
		// Shares the manager's list, so later changes show on refresh but no rows are added for
		// new products.
		_products = prod;
		foreach (ProductData product in _products)
		{
			GameObject obj = Object.Instantiate<GameObject>(_elePref);
			obj.transform.parent = _listTransform;
			obj.GetComponent<RectTransform>().localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
		}
		_peaksCounters = new int[_products.Count];
	}

	public void RefreshData()
	{
		for (int i = 0; i < _products.Count; i++)
		{
			Transform child = _listTransform.GetChild(i);
			ProductData productData = _products[i];
			Text component = ((Component)child.GetChild(0)).GetComponent<Text>();
			Text component2 = ((Component)child.GetChild(1)).GetComponent<Text>();
			Text component3 = ((Component)child.GetChild(2)).GetComponent<Text>();
			Text component4 = ((Component)child.GetChild(3)).GetComponent<Text>();
			Text component5 = ((Component)child.GetChild(4)).GetComponent<Text>();
			Text component6 = ((Component)child.GetChild(5)).GetComponent<Text>();
			component.text = productData.GetItemData.Name;
			component2.text = productData.GetItemData.Price.ToString();
			float currPrice = productData.GetCurrPrice;
			float num = productData.GetItemData.Price;
			float num2 = currPrice / num;
			// Counts refreshes where price exceeds 140% of base, e.g. 150 on base 100.
			if (num2 > 1.4f)
			{
				_peaksCounters[i]++;
				component5.text = _peaksCounters[i].ToString();
			}
			if (num2 < 1f)
			{
				((Graphic)component3).color = Color.red;
			}
			else
			{
				((Graphic)component3).color = Color.green;
			}
			component3.text = currPrice.ToString();
			component4.text = productData.GetPriceWithPlayerModAsInt.ToString();
			component6.text = productData.GetImpactFromLastSeason.ToString();
		}
	}
}
