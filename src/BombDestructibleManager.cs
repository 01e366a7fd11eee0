/*
 * Tracks every BombDestructible in the scene and saves whether each is still standing. Buildings
 * are matched to saved values only by array position, so the order FindObjectsOfType returns must
 * be the same when saving and loading. GetBombDestructable must run, which happens on the
 * delayed-loading event, before PostLoad or any query.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombDestructibleManager : MonoBehaviour, ISaveManager
{
    public static BombDestructibleManager Instance;
    private BombDestructible[] _bombDest;
    private List<bool> _buildingStatus = new List<bool>();

    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);
    private bool _setupDone;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        MultiSceneManager.Instance.OnDelayedLodingDoneEvent += GetBombDestructable;
    }

    public string SaveInformation()
    {
        string saveString = null;

        foreach (var bombDest in _bombDest)
        {
            // Produces strings like "True|False|". With no destructibles found, the result is
            // null.
            saveString += bombDest.gameObject.activeSelf + "|";
        }

        return saveString;
    }

    public void LoadInformation(string info)
    {
        _buildingStatus.Clear();
        string[] sStringSplit = info.Split('|');

        for (int i = 0; i < sStringSplit.Length; i++)
        {
            // The trailing separator leaves an empty last piece, and this skips it; a piece that
            // is not "True" or "False" throws.
            if (!string.IsNullOrEmpty(sStringSplit[i]))
            {
                _buildingStatus.Add(bool.Parse(sStringSplit[i]));
            }
        }
    }

    public void PostLoad()
    {
        if (!_setupDone)
        {
            Debug.LogError("Bomb Dest Manager: Post load is before setup");
            return;
        }

        for (int i = 0; i < _bombDest.Length; i++)
        {
            // If fewer values were saved than buildings exist, the extra buildings stay untouched.
            if (i > _buildingStatus.Count - 1)
            {
                break;
            }

            if (!_buildingStatus[i])
            {
                _bombDest[i].DestroyBuilding();
            }
        }
    }

    /// <summary>
    /// Gets bomb destructible.
    /// </summary>
    public void GetBombDestructable()
    {
        // The Start subscription runs this once the delayed scene loading finishes, and sets the
        // ready flag that PostLoad checks.
        _bombDest = FindObjectsOfType<BombDestructible>();
        _setupDone = true;
    }

    /// <summary>
    /// Returns how much of destroyed objects is around the point.
    /// </summary>
    /// <param name="sNamePart">String which object must contain.</param>
    /// <returns>Count of destroyed objects.</returns>
    public int GetDestroyedCount(string sNamePart)
    {
        int count = 0;

        foreach (BombDestructible bombDest in _bombDest)
        {
            // Counts inactive destructibles whose name contains the fragment, regardless of
            // position.
            if (bombDest.name.Contains(sNamePart) && !bombDest.gameObject.activeSelf)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Is anything in the area destroyed.
    /// </summary>
    /// <param name="vCenter">Center point.</param>
    /// <param name="fRadius">Radius.</param>
    /// <returns>True if something is destroyed. False is nothing was destroyed.</returns>
    public bool IsAnythingInRadiusDestroyed(Vector3 vCenter, float fRadius)
    {
        for (int i = 0; i < _bombDest.Length; i++)
        {
            // The radius check is inclusive, and the first destroyed match returns true.
            if (Vector3.Distance(_bombDest[i].transform.position, vCenter) <= fRadius)
            {
                if (!_bombDest[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void ForceDestruction(string sName)
    {
        for (int i = 0; i < _bombDest.Length; i++)
        {
            // Only the first exact name match is destroyed.
            if (_bombDest[i].name == sName)
            {
                _bombDest[i].DestroyBuilding();
                return;
            }
        }
    }
}
