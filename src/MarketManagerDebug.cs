/*
 * Debug table for the market. IncjectData keeps a reference to the product list and instantiates
 * one row per product under the list transform. RefreshData then fills row i from product i. Rows
 * are matched to products by child index, so rows and products must stay in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
		_products = prod;
		foreach (ProductData product in _products)
		{
			GameObject row = Object.Instantiate<GameObject>(_elePref);
			row.transform.parent = _listTransform;
			row.GetComponent<RectTransform>().localPosition = Vector3.zero;
			row.transform.localScale = Vector3.one;
		}
		_peaksCounters = new int[_products.Count];
	}

	public void RefreshData()
	{
		for (int i = 0; i < _products.Count; i++)
		{
			Transform child = _listTransform.GetChild(i);
			ProductData productData = _products[i];
			Text nameText = child.GetChild(0).GetComponent<Text>();
			Text basePriceText = child.GetChild(1).GetComponent<Text>();
			Text currentPriceText = child.GetChild(2).GetComponent<Text>();
			Text playerPriceText = child.GetChild(3).GetComponent<Text>();
			// Each row has six text children, in order: name, base price, current price, player
			// price, peaks and last-season impact.
			Text peaksText = child.GetChild(4).GetComponent<Text>();
			Text seasonImpactText = child.GetChild(5).GetComponent<Text>();
			nameText.text = productData.GetItemData.Name;
			basePriceText.text = productData.GetItemData.Price.ToString();
			float currPrice = productData.GetCurrPrice;
			float basePrice = productData.GetItemData.Price;
			// Ratio of current to base price. Above 1.4 counts as a peak, so an item with base
			// price 10 selling at 15 adds one peak per refresh. Below 1 the price shows red,
			// otherwise green.
			float priceRatio = currPrice / basePrice;
			if (priceRatio > 1.4f)
			{
				_peaksCounters[i]++;
				peaksText.text = _peaksCounters[i].ToString();
			}
			if (priceRatio < 1f)
			{
				currentPriceText.color = Color.red;
			}
			else
			{
				currentPriceText.color = Color.green;
			}
			currentPriceText.text = currPrice.ToString();
			playerPriceText.text = productData.GetPriceWithPlayerModAsInt.ToString();
			seasonImpactText.text = productData.GetImpactFromLastSeason.ToString();
		}
	}
}
