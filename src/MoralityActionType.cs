/// <summary>
/// Kinds of morality action; _MAX equals 11, the count before it.
/// </summary>
public enum MoralityActionType
{
	ExplodeAnimal,
	KillAnimalWithTrap,
	NoEvilDeedsAllDayLong,
	VisitChurch,
	Stealing,
	DrinkingHard,
	KickingAnimal,
	CleaningEnvironment,
	CleaningHorse,
	CattleBirth,
	DonateChurch,
	_MAX
}
