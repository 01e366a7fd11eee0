/*
 * Switches AudioMixer snapshots as GameManager reports changes in game state. Awake keeps the
 * first instance as the singleton and destroys later duplicates. Start subscribes handlers to the
 * pause, unpause, main menu, new game and tutorial events, and OnDestroy removes them. New game,
 * tutorial and unpause all lead to the gameplay snapshot, and each transition takes its serialized
 * duration. The three mixers are public so options code can reach them.
 */
using UnityEngine;
using UnityEngine.Audio;

//Basically manages the snapshots switching when the game is paused/unpaused
public class AudioManager : MonoBehaviour
{
	public static AudioManager Instance { get; private set; }
    
    [SerializeField] private AudioMixerSnapshot _paused;
    [SerializeField] private AudioMixerSnapshot _gameplay;
    
    [SerializeField] private AudioMixerSnapshot _mainMenu;
    
    //Referenced by the options
    [SerializeField] public AudioMixer _masterMixer;
    [SerializeField] public AudioMixer _musicMixer;
    [SerializeField] public AudioMixer _sfxMixer;
    
    /// <summary>
    /// Durations in seconds passed to TransitionTo.
    /// </summary>
    [SerializeField] private float _transitionToMainMenu = 1f;
    [SerializeField] private float _transitionToPlaying = 1f;
    [SerializeField] private float _transitionToPaused = 1f;

	private void Awake()
	{
		// A duplicate destroys its whole GameObject and returns, and Instance keeps pointing to
		// the first one.
		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			Destroy(gameObject);
			return;
		}
	}

	void Start()
	{
		// Subscription happens only if GameManager exists when Start runs. Otherwise this object
		// never changes snapshots.
		if (GameManager.Instance)
		{
            GameManager.Instance.OnGamePaused += OnGamePaused;
            GameManager.Instance.OnGameUnpaused += OnGameUnpaused;
            GameManager.Instance.OnMainMenu += OnMainMenuOpened;
            GameManager.Instance.OnNewGameStarted += OnNewGameStarted;
            // The tutorial start reuses the new-game handler, so it also reaches the gameplay
            // snapshot.
            GameManager.Instance.OnTutorialStarted += OnNewGameStarted;
		}
    }

    void OnDestroy()
    {
        // Removing a handler that was never added is harmless, so destroyed duplicates can pass
        // through here too.
        if (GameManager.Instance)
        {
            GameManager.Instance.OnGamePaused -= OnGamePaused;
            GameManager.Instance.OnGameUnpaused -= OnGameUnpaused;
            GameManager.Instance.OnMainMenu -= OnMainMenuOpened;
            GameManager.Instance.OnNewGameStarted -= OnNewGameStarted;
            GameManager.Instance.OnTutorialStarted -= OnNewGameStarted;
        }
    }
    #region EventHandling
    private void OnNewGameStarted()
    {
        _gameplay.TransitionTo(_transitionToPlaying);
    }

    private void OnMainMenuOpened()
    {
        _mainMenu.TransitionTo(_transitionToMainMenu);
    }

    private void OnGamePaused()
    {
        _paused.TransitionTo(_transitionToPaused);
    }

    private void OnGameUnpaused()
    {
        // Unpausing always returns to gameplay, not to whichever snapshot was active before the
        // pause.
        _gameplay.TransitionTo(_transitionToPlaying);
    }
    #endregion
	#region FX
	public void PlayEndGame(bool win)
    {
        
    }

    public void PlayStartGame()
    {

    }

    #endregion
}
