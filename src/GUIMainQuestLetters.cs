/*
 * Shows one quest letter at a time with optional music and lets the player skip it by holding
 * Space or gamepad B for over a second, drawn as a fill bar. ShowLetter opens the window and
 * activates the letter whose index equals the letter's ID. Finishing stops the music and reports
 * once to the letter object, passing true on the skip path and false on close.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIMainQuestLetters : GUIWindow
{
	[SerializeField] GameObject[] m_Letters = null;
	[SerializeField] Image m_HoldProgress = null;
	[SerializeField] AudioSource m_MusicSource = null;

	MainQuestLetter m_MQL 			= null;
	float m_fSkipHold 				= 0.0f;

	private void Update()
	{
		if( Input.GetKey( KeyCode.Space ) || ControllerSupport.Instance.IsButton( ControllerSupport.Button.Gamepad_B ) )
		{
			m_fSkipHold += Time.deltaTime;
			if( m_fSkipHold > 1.0f )
			{
				_skipOnClose = true;
                m_fSkipHold = 0.0f;
				OnFinished( true );
			}
		}
		else
		{
			m_fSkipHold = 0.0f;
		}

		// The fill follows held seconds, so the bar is nearly full just as the skip triggers.
		m_HoldProgress.fillAmount = m_fSkipHold;
	}

	public override void Open()
	{
		base.Open();
        _skipOnClose = false;
	}

	public override void Close()
	{
		base.Close();

        if (_skipOnClose)
        {
            return;
        }

		if( m_MQL != null )
		{
			OnFinished( false );
		}
	}

	public void ShowLetter( MainQuestLetter mql )
	{
		Open();
		
		Setup( mql );
	}

	void Setup( MainQuestLetter mql )
	{
		m_MQL = mql;

		for( int i = 0; i < m_Letters.Length; ++i )
		{
			m_Letters[i].SetActive( i == m_MQL.ID );

			if( i == m_MQL.ID )
			{
				m_Letters[i].GetComponent<Animation>().Play();
			}
		}

		m_fSkipHold = 0.0f;
		m_HoldProgress.fillAmount = 0.0f;
		m_HoldProgress.enabled = true;

		if( m_MQL.Music != null )
		{
			m_MusicSource.clip = m_MQL.Music;
			m_MusicSource.Play();
		}
	}

	void OnFinished( bool bCallGUIManager )
	{
		m_MusicSource.Stop();
		m_MusicSource.clip = null;

		if( m_MQL == null )
		{
			return;
		}

		m_MQL.OnFinished( bCallGUIManager );
		m_MQL = null;
	}

    private bool _skipOnClose;
}
