/*
 * Offers a Sleep interaction that starts SleepingActivity. It registers with WifeManager for the
 * bed's lifetime and exposes marker positions, plus a blocking reason that other code sets and
 * clears.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class containing reference to custom bed sleeping point
/// </summary>
public class Bed : MonoBehaviour, IInteractive
{
    [SerializeField] private Transform _centerPositionMarker;
    [SerializeField] private Transform _entrancePositionMarker;
    [SerializeField] private Transform m_tPlaceToSleepWife;


    public Vector3 CenterPosition
    {
        get
        {
            // Without a center marker, the bed's own position is used.
            if (!_centerPositionMarker)
            {
                return this.transform.position;
            }

            return _centerPositionMarker.position;
        }
    }

    public Transform Entrance
    {
        get
        {
            return _entrancePositionMarker;
        }
    }

	private void Start() {
		// Skipped when no WifeManager exists; OnDestroy removes the bed under the same condition.
		if (WifeManager.Instance != null) {
        	WifeManager.Instance.AddBed(this);
		}
    } 

	private void OnDestroy() {
		if (WifeManager.Instance != null) {
        	WifeManager.Instance.RemoveBed(this);
		}
    } 

    public string ReasonWhyCantSleep { get; private set; }

    public void GetInteractions(List<Interaction> list)
    {
        list.Add(new Interaction("Sleep", typeof(SleepingActivity), base.gameObject));
    }

    public void MakeReasonCantSleep(string reason)
    {
        this.ReasonWhyCantSleep = reason;
    }

    public void DisableReason()
    {
        this.ReasonWhyCantSleep = null;
    }

    public Transform PlaceToSleepForWife
    {
        get
        {
            return m_tPlaceToSleepWife;
        }
    }
}
