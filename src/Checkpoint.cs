/// <summary>
/// The story points a new game can resume from, kept in PlayerPrefs under "Checkpoint" as the
/// value's integer. None (also read as Nothing) is 0, what a new game or the tutorial writes, and
/// means there is no checkpoint: Continue then loads the savegame.
/// </summary>
public enum Checkpoint
{
	None = 0,
	Nothing = None,
	Tutorial,
	Cutscene_EndOfTutorial,
	FirstNightAtHome,
	Fire,
	Rebuilding,
	BikeReturn,
	CrowShooting,
	Wedding
}
