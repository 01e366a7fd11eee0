/*
 * Holds a sign's 3D text and colour, cuts text to two lines of m_iMaxCharsPerLine characters, and
 * offers an EditSign interaction that runs SetSignTextActivity.
 */
using UnityEngine;
using System.Collections.Generic;

public class SignText : MonoBehaviour, IInteractive
{
	[SerializeField] protected TextMesh m_Text3D;
	[SerializeField] protected Color[] m_Colors;
	[SerializeField] private int m_iMaxCharsPerLine = 12;

	protected int m_iColorID;

	public Color[] Colors => m_Colors;

	public string GetText()
	{
		return m_Text3D.text;
	}

	public int GetColorID()
	{
		return m_iColorID;
	}

	/// <summary>
	/// With 12 characters per line, a 30-character text is cut to 24 and gets a break inserted at
	/// index 12; text that already holds a newline is only cut.
	/// </summary>
	public void SetText( string sText )
	{
		if(sText.Length > 2 * m_iMaxCharsPerLine)
		{
			sText = sText.Substring( 0, 2 * m_iMaxCharsPerLine );
		}

		if(sText.Length > m_iMaxCharsPerLine && !sText.Contains( "\n" ))
		{
			sText = sText.Insert( m_iMaxCharsPerLine, "\n" );
		}

		m_Text3D.text = sText;
	}

	public virtual void SetColor( int iColorID )
	{
		m_iColorID = iColorID;
		// iColorID indexes m_Colors directly and is stored for GetColorID.
		m_Text3D.color = m_Colors[iColorID];
	}

	public void GetInteractions( List<Interaction> list )
	{
		list.Add( new Interaction( "EditSign", typeof( SetSignTextActivity ), gameObject ) );
	}
}
