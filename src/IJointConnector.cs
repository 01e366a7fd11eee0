using UnityEngine;

/// <summary>
/// What pulls a connectee: a tractor, horse, bike or motorcycle.
/// </summary>
public interface IJointConnector
{
	bool IsConnected();

	Transform GetConnectorPoint();

	void OnConnectedWith(GameObject go);

	Transform GetMain();

	void OnDisconnected();

	void AutoDisconnect();

	GameObject GetConnected();
}
