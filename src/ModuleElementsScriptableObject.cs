using UnityEngine;

[CreateAssetMenu(fileName = "ModuleElement", menuName = "Modules/ModuleElement")]
public class ModuleElementsScriptableObject: ScriptableObject     //класс предметов и кол-ва вещей, требуемых для ремонта одного элемента
{
    public string Name;
    public string Info;
    
    [System.Serializable]
    public struct Requiment
    {
        public ItemData Item;
        public int Amount;
    }
    [SerializeField] public Requiment[] Requiments;
}
