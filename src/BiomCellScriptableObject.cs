/*
 * Asset that lists what a biome cell can spawn. Each entry gives a season range, a size class,
 * candidate prefabs and an integer density; this type only holds that data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New Biom", menuName = "Bioms")]
public class BiomCellScriptableObject : ScriptableObject
{


    public List<ObjectsDensity> ListOfSpawn = new List<ObjectsDensity>();

    [Serializable]
    public class ObjectsDensity
    {
        public enum SizeOfItem
        {
            SMALL,
            BIG
        }

        public TimePeriodPreset.Season seasonBeginning;
        public TimePeriodPreset.Season seasongEnding;
        public SizeOfItem sizeOfItem;
        public List<GameObject> SpawnPrefab = new List<GameObject>();
        public int Density;
    }
}
