using UnityEngine;

public class RuinedHouseLinker : MonoBehaviour
{
    public static RuinedHouseLinker Instance;

    [SerializeField]
    private BombDestructible[] _bombDestructibles;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// return true if building is standing :) so it is not destroyed
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool CheckIndexIsBuildingStanding(int index)
    {
        index = Mathf.Clamp(index, 0, _bombDestructibles.Length - 1);
        var dObject = _bombDestructibles[index];

        if (dObject == null)
            return false;

        return dObject.gameObject.activeSelf;
    }
}
