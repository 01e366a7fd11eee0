/*
 * Listener handed the current date and time when time changes.
 */
using System;

public interface ITimeHasChangedListener
{
	void TimeHasChanged(DateTime currentDateTime);
}
