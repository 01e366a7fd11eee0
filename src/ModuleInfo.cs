using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModuleInfo : MonoBehaviour, IPointerDownHandler   //класс, отвечающий за смену интерфейса после ремонта 1ого модуля
{
    private Player _player;                                    
    private RepairActivity _repairActivity;
    private BreakSystem _breakSystem;
    
    private Text _quality;
    private Image _backGround;
    public int index;

    void Start()
    {
        _player = Player.Instance;                                                   //получение игрока
        _repairActivity = _player.GetComponent<RepairActivity>();                    //получение компонента ремонта
        // These child paths must match the UI hierarchy; if a child is missing, Find returns null
        // and Start throws.
        _quality = transform.Find("BackGround/Quality").GetComponent<Text>();        //получение текста из интерфейса
        _backGround = transform.Find("BackGround").GetComponent<Image>();            //получение интерфейса
    }
    /// <summary>
    /// Changes only this entry's visuals: quality reads 100%, the background turns green and the
    /// Grounded child is hidden. The module's own state is not touched here.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)             //переопределение виртуальной функции нажатия для ремонта конкретного модуля
    { 
        _quality.text = "100%";
        _backGround.color = Color.green;
        
        transform.Find("BackGround/Grounded").gameObject.SetActive(false);
    }
}
