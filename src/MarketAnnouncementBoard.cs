/*
 * Offers one "Check" interaction, built once in Awake and appended to each caller's list, that
 * starts a WatchMarketBoardActivity; Start sets the header from a localized string.
 */
using System.Collections.Generic;
using UnityEngine;

public class MarketAnnouncementBoard : MonoBehaviour, IInteractive
{
	[SerializeField]
	private TextMesh m_HeaderTextRenderer;

	private List<Interaction> _result = new List<Interaction>();

	private void Awake()
	{
		Interaction checkInteraction = new Interaction("Check", typeof(WatchMarketBoardActivity), base.gameObject);
		_result.Add(checkInteraction);
	}

	private void Start()
	{
		m_HeaderTextRenderer.text = LocalizedTexts.Get("MarketBoard_LaborLeaders");
	}

	public void GetInteractions(List<Interaction> list)
	{
		list.AddRange(_result);
	}
}
