using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Класс, ответственный за функционал для выхода из строя модулей
/// </summary>
public class BreakSystem : MonoBehaviour, IInteractive
{
    /// <summary>
    /// Per-module copy of the damage state, so runtime changes need not be written into the shared
    /// ScriptableObject asset.
    /// </summary>
    public struct CopyOfModule //структура для копии информации о модуле
    {
        public bool isDamaged;                         
        public List<float> Requiments;
    }

    [SerializeField] public List<ModuleScriptableObject> Modules = new List<ModuleScriptableObject>();          //массив всех ScriptableObject с модулями
    [SerializeField] public List<GameObject> CollisionForModules = new List<GameObject>();                           //массив объектов для коллизий каждого модуля
    [SerializeField] public List<GameObject> CollisionModulesExecptions = new List<GameObject>();                    //массив коллизий, необходимых для модуля-ключа для объекта другого модуля
    public List<CopyOfModule> CopysOfModules = new List<CopyOfModule>();                                             //копия структуры для хранения информации о модулях
    private Player _player;                                                                                          //переменная игрока

    void Start()
    {
        // Player.Instance is cached in Start, so GetInteractions relies on Start having already
        // run.
        _player = Player.Instance;                                                                                   //получение игрока
        #region инициализация исходного положения для состояния модулей
        foreach (var module in Modules)
        {
            var newCopyOfModule = new CopyOfModule(){
                isDamaged = module.IsDamaged,                                                                        //получение копии состояния всех модулей
                Requiments = new List<float>()          
            };
            CopysOfModules.Add(newCopyOfModule);
        }
        #endregion
    }
    /// <summary>
    /// Offers Repair only while the player carries a WrenchHoldingBehaviour component; otherwise
    /// the list is left unchanged.
    /// </summary>
    public void GetInteractions(List<Interaction> list)                                                              //переопределение функции предоставления списка взаимодействий
    {
        if (_player.GetComponent<WrenchHoldingBehaviour>())
        {
            list.Add(new Interaction("Repair", typeof(RepairActivity), this.gameObject));                            //добавление взаимодействия с активностью по ремонту
        }
    }
}
