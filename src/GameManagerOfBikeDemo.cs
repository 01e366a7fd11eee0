using UnityEngine;

public class GameManagerOfBikeDemo : MonoBehaviour
{
    [SerializeField]
    private GameObject come;//教练
    [SerializeField]
    private GameObject back;//背骑
    [SerializeField]
    private GameObject home;//教回家
    [SerializeField]
    private GameObject winPanel;//赢了的页面
    [SerializeField]
    private GameObject losePanel;//输了的页面
    [SerializeField]
    private BicycleController player;//自行车

    public static GameManagerOfBikeDemo Instance { get; private set; }

    public bool IsGameRunning { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        come.SetActive(false);
        back.SetActive(false);
        home.SetActive(false);
        winPanel.SetActive(false);
        losePanel.SetActive(false);
        IsGameRunning = false;
    }

    private void Start()
    {
        // A fall always counts as a loss.
        player.OnFallOver += () => { EndGame(false); };//当摔倒时触发自定义的EndGame
        // The bike stays disabled until StartGame so it cannot be ridden before the round starts.
        player.enabled = false;
    }

    public void StartGame()
    {
        AudioManager.Instance.PlayStartGame();

        IsGameRunning = true;
        player.enabled = true;
        // The three objects appear one after another, one second apart, at 1, 2 and 3 seconds
        // after start.
        Invoke("ActivateCome", 1f);
        Invoke("ActivateBack", 2f);
        Invoke("ActivateHome", 3f);
        //开始执行游戏
    }

    /// <summary>
    /// A fall after a win still calls it, but only the first call while the game is running takes
    /// effect; the panels are only ever switched on here.
    /// </summary>
    public void EndGame(bool win)
    {
        if (!IsGameRunning)
        {
            return;
        }
        AudioManager.Instance.PlayEndGame(win);

        IsGameRunning = false;
        if (win)
        {
            winPanel.SetActive(true);
            return;
        }
        losePanel.SetActive(true);
    }

    void ActivateCome()
    {
        come.SetActive(true);//启用教练
    }
    void ActivateBack()
    {
        back.SetActive(true);//启用背骑
    }
    void ActivateHome()
    {
        home.SetActive(true);//启用教回家
    }
}
