/// <summary>
/// What GameManager is running. Gameplay and playing are the same state: the game is played and
/// not paused.
/// </summary>
public enum GameState
{
	MainMenu,
	Gameplay,
	playing = Gameplay,
	Paused
}
