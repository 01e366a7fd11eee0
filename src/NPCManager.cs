/*
 * Holds a registry of AINPC components, seeded in the inspector and changed through AddNPCToBase,
 * which skips duplicates, and RemoveNPCFromBase, which ignores entries not present.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCManager : MonoBehaviour
{
    public static NPCManager Instance;

    [SerializeField] private List<AINPC> _npcs = new List<AINPC>();

    #region Properties
    public List<AINPC> NPCS { get => _npcs; }
    #endregion

    #region Monobeh

    void Awake()
    {
        Instance = this;
    }

    #endregion

    public void AddNPCToBase(AINPC aiNPC)
    {
        if(!_npcs.Contains(aiNPC))
        {
            _npcs.Add(aiNPC);
        }
    }

    public void RemoveNPCFromBase(AINPC aiNPC)
    {
        if (_npcs.Contains(aiNPC))
        {
            _npcs.Remove(aiNPC);
        }
    }
}
