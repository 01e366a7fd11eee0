/*
 * Saves state as a string, loads it, post-load hook, season pair.
 */
using System;

public interface ISaveManager
{
	string SaveInformation();

	void LoadInformation(string info);

	void PostLoad();

	ValueTuple<int, int> LoadedSeasonID { get; set; }
}
