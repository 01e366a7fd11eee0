/*
 * Serves a hand-placed waypoint route as world positions. The inspector list is the inbound route,
 * and Awake builds a reversed copy of it for the outbound route. GetPath reads each waypoint's
 * position when it is called, so waypoints that have moved since are reflected.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomPathNoAStar : MonoBehaviour
{
    [Tooltip("Setup as path IN")]
    [SerializeField] private List<Transform> _path;

    private List<Transform> _returnPath;

    private void Awake()
    {
        // Reverses a copy, so the serialized inbound list keeps its order.
        _returnPath = new List<Transform>(_path);
        _returnPath.Reverse();
    }

    public List<Vector3> GetPath(TypeOfPath typeOfPath)
    {

        switch (typeOfPath)
        {
            case TypeOfPath.IN:
                return FromTransformToVector(_path);
            case TypeOfPath.OUT:
                return FromTransformToVector(_returnPath);
        }
        // Any enum value other than IN and OUT falls back to the inbound route.
        return FromTransformToVector(_path);
    }

    private List<Vector3> FromTransformToVector(List<Transform> transformList)
    {
        List<Vector3> returnList = new List<Vector3>();
        foreach (Transform waypoint in transformList)
        {
            returnList.Add(waypoint.position);
        }
        return returnList;
    }

    public enum TypeOfPath
    {
        IN,
        OUT
    }
}
