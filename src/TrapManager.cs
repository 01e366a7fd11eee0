/*
 * Keeps a duplicate-free list of active traps, exposed through a read-only view that reflects
 * later adds and removals.
 */
using System.Collections.Generic;

public class TrapManager
{
	public IList<Trap> GetActiveTraps { get; private set; }

	private List<Trap> _activeTraps = new List<Trap>();

	public TrapManager()
	{
		GetActiveTraps = _activeTraps.AsReadOnly();
	}

	public void AddTrap(Trap trap)
	{
		if(!_activeTraps.Contains(trap))
		{
			_activeTraps.Add(trap);
		}
	}

	public void RemoveTrap(Trap trap)
	{
		_activeTraps.Remove(trap);
	}
}
