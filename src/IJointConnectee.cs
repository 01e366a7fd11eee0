using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A machine or trailer that a tractor, horse or bike pulls; the puller hands its external
/// commands on to it.
/// </summary>
public interface IJointConnectee
{
	Transform GetMain();

	void Offset(Vector3 vOffset);

	bool IsConnected();

	void AutoDisconnect();

	List<string> GetExternalCommands();

	void OnExternalCommand(int iCommandID);
}
