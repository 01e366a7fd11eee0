/*
 * Creates bird perches along straight segments when the object starts. A "PosForBirds" child with
 * identity local transform is made first, then for each SeatPlace the perch prefab is instantiated
 * at evenly spaced local positions from pos1 to pos2, ends included.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SeatBirds : MonoBehaviour
{
    [Serializable]
    public class SeatPlace
    {
        //Provide the density of perches. The vector represents the linear spacing of the perches.
        public float density;
        public Vector3 pos1;
        public Vector3 pos2;

        public SeatPlace(Vector3 p1, Vector3 p2, float d)
        {
            density = d;
            pos1 = p1;
            pos2 = p2;
        }
    }

    [SerializeField]
    public List<SeatPlace> Places = new List<SeatPlace>();


    private GameObject _posForBirds;

    public GameObject GetPosForBirds { get { return _posForBirds; } }

    [SerializeField]
    private GameObject _placeForBirdsPrefab;

    void Start()
    {
        _posForBirds = new GameObject("PosForBirds");
        _posForBirds.transform.parent = transform;
        _posForBirds.transform.localPosition = new Vector3(0, 0, 0);
        _posForBirds.transform.localRotation = Quaternion.Euler(0, 0, 0);
        _posForBirds.transform.localScale = new Vector3(1, 1, 1);

        foreach (SeatPlace item in Places)
        {
            // Step between perches. Example: density 4 from (0,0,0) to (2,0,0) gives step 0.5 and
            // j = 0..4, so five perches at x = 0, 0.5, 1, 1.5, 2; a density of 2.5 gives step 0.8
            // and perches at 0, 0.8 and 1.6.
            Vector3 dp = item.pos2 - item.pos1;
            dp /= item.density;
            for (int j = 0; j <= item.density; j++)
            {
                GameObject go = Instantiate(_placeForBirdsPrefab, transform.position, Quaternion.identity);
                go.transform.parent = _posForBirds.transform;
                // Because PosForBirds has identity local transform, these positions are also local
                // to this object.
                go.transform.localPosition = item.pos1 + j * dp;
            }
        }
    }
}
