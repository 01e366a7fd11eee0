/*
 * Asset describing one placeable building: its prefab, icon, category, the items needed for
 * scaffolding and for the finished build, the placement collider box, and snapping settings.
 * BuildingAdministrator loads every asset of this type from Resources and matches saved records by
 * asset name, so a renamed asset no longer matches older save strings.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Building Recipie", menuName = "BuildingRecipie/Default")]
public class BuildingRecipie : ScriptableObject
{
    public bool IsInterior => _isInterior;
    [SerializeField]
    private bool _isInterior;

    public CategoryOfBuilding Category = CategoryOfBuilding.others;
    public Sprite Icon;
    public GameObject BuildingPrefab;
    public Vector3 CustomPivot;

    /// <summary>
    /// Each entry is an item and its count; BuildingAdministrator checks each one with
    /// Inventory.HasItem.
    /// </summary>
    public List<Recipe> ReqItems = new List<Recipe>();
    public List<Recipe> ReqScaffolding = new List<Recipe>();
    [Header("Collider")]
    public Vector3 SizeOfCollider;
    public Vector3 PosOfCollider;

    [Header("Snapping")]
    [SerializeField]
    private bool _snapping;
    public bool Snapping => _snapping;
    [SerializeField]
    private bool _doubleSnap;
    public bool DoubleSnap => _doubleSnap;
    [SerializeField]
    private float _minSnappingDistance = 0.3f;
    public float MinSnappingDistance => _minSnappingDistance;
    [Tooltip("Has Impact on distance between player and ghost")]
    public float Size = 1f;

    [System.Serializable]
    public struct Recipe
    {
        public ItemData ItemData;
        /// <summary>
        /// Number of ItemData units needed.
        /// </summary>
        public int number;
    }
}
