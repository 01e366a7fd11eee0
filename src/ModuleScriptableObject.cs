using UnityEngine;

[CreateAssetMenu(fileName = "Module", menuName = "Modules/Module")]
public class ModuleScriptableObject : ScriptableObject                       //класс ScriptableObject модулей и его элементов
{
    public string Name;
    public string Path;
    /// <summary>
    /// Starting damage flag; BreakSystem copies it in Start rather than reading it later.
    /// </summary>
    public bool IsDamaged;
    
    [SerializeField] public ModuleElementsScriptableObject[] Elements;        //массив элементов
}
