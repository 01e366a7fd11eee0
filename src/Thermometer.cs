/*
 * Shows the ambient temperature by scaling a pointer along Y whenever EnviroManager reports a
 * change. It also offers a Check interaction that speaks the temperature at the thermometer's
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

public class Thermometer : MonoBehaviour, IInteractive
{
	[SerializeField] private Transform m_tPointer;

	[Tooltip( "Pointer scale at 0 Celcius" ), SerializeField] private float m_fTempStart;
	[Tooltip( "Pointer temperature scaling multiplier" ), SerializeField] private float m_fTempScale;

	private void Start()
	{
		EnviroManager.Instance.OnTemperatureChanged += OnTemperatureChanged;
	}

	private void OnDisable()
	{
		EnviroManager.Instance.OnTemperatureChanged -= OnTemperatureChanged;
	}

	private void OnDestroy()
	{
		EnviroManager.Instance.OnTemperatureChanged -= OnTemperatureChanged;
	}

	void OnEnable()
	{
		// Refreshes the pointer at once on enable, since otherwise it only moves on change events.
		if(EnviroManager.Instance)
		{
			EnviroManager.Instance.OnTemperatureChanged += OnTemperatureChanged;
			OnTemperatureChanged();
		}
	}

	public void GetInteractions( List<Interaction> list )
	{
		list.Add( new Interaction( "Check", null, gameObject, CheckTemperature ) );
	}

	public void CheckTemperature()
	{
		int iCurrentTemperatureInCelcius = (int)EnviroManager.Instance.CurrentTemperature;

		List<HeatedZone> heatedZones = Utils.FindAllObjectsOfTypeInScene<HeatedZone>();
		// A HeatedZone containing the thermometer replaces the ambient value; if several contain
		// it, the last one in the list wins.
		foreach( HeatedZone zone in heatedZones )
		{
			if( zone.Contains( transform.position ) )
			{
				iCurrentTemperatureInCelcius = (int)zone.CurrentTemperature;
			}
		}

		int iCount = LocalizedTexts.GetCount( "TemperatureCheck_" );
		// Random.Range's upper bound is exclusive, so a text numbered 1 to iCount is picked.
		string checkSay = LocalizedTexts.Get( "TemperatureCheck_" + Random.Range( 1, iCount + 1 ) );
		checkSay += " " + iCurrentTemperatureInCelcius + "C";

		Player.Instance.GetComponent<SpeakAbility>().SpeakLocalized( checkSay, 3 );
	}

	void OnTemperatureChanged()
	{
		// Y scale is m_fTempStart plus the temperature times m_fTempScale; with 0.5 and 0.01, 20
		// degrees gives 0.7.
		float temp = m_fTempStart + EnviroManager.Instance.CurrentTemperature * m_fTempScale;
		m_tPointer.localScale = new Vector3( 1, temp, 1 );
	}
}
