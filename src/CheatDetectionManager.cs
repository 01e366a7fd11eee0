/*
 * Flags tampered game state. It keeps shadow copies of money, HP and in-game time, XOR-encoded
 * with a fixed key, alongside honeypot fields that must keep constant values and a cheater flag
 * stored four ways. A coroutine started in Start checks every half-second of real time once
 * MultiSceneManager reports Done. It compares the shadows with live values from Player,
 * PlayerHealth and SaveFileManager and flags through SetCheater. Other code has to update the
 * shadows through SetMoney, ChangeMoney and SetHP whenever the live values change, or the checks
 * will flag. Flags, report and shadows go into the save through SaveInformation and come back
 * through LoadInformation.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class CheatDetectionManager : MonoBehaviour, ISaveManager
{
    public (int, int) LoadedSeasonID { get; set; } = (-1, -1);

    #region Vars

    private MultiSceneManager _multiSceneManager;
    private SaveFileManager _saveFileManager;
    private Player _player;
    private PlayerHealth _playerHealth;
    private const float _checkCheatInRAMUpdate = 0.5f;
    //Cheater check
    private bool _isCheaterBool = false;
    /// <summary>
    /// SetCheater writes all four cheater fields together. If any one of them differs from its
    /// clean value (false, 0, 0, "false"), IsCheaterGeneral flags and then sets all four.
    /// </summary>
    private int _isCheaterInt = 0;
    private byte _isCheaterByte = 0;
    private string _isCheaterString = "false";
    /// <summary>
    /// Each honeypot starts equal to its matching Check constant. CheckHoneypots flags on any
    /// difference, so a public setter writing any other value gets the player flagged at the next
    /// check.
    /// </summary>
    private uint _honeypot1 = 7491272;
    private int _honeypot2 = 72;
    private byte _honeypot3 = 15;
    private int _honeypot4 = 86;
    private int _honeypot5 = 17;
    private int _honeypot6 = 184;
    private float _honeypot7 = 57;
    private float _honeypot8 = 158;
    private float _honeypot9 = 1167;
    private float _honeypot10 = 3827;
    private float _honeypot11 = 6751;
    private const uint _honeypot1Check = 7491272;
    private const int _honeypot2Check = 72;
    private const byte _honeypot3Check = 15;
    private const int _honeypot4Check = 86;
    private const int _honeypot5Check = 17;
    private const int _honeypot6Check = 184;
    private const float _honeypot7Check = 57;
    private const float _honeypot8Check = 158;
    private const float _honeypot9Check = 1167;
    private const float _honeypot10Check = 3827;
    private const float _honeypot11Check = 6751;
    private const int _honeypot12Check = 0;
    private const int _honeypot13Check = 1;
    private int _honeypot12 = 0;
    private int _honeypot13 = 1;
    private string _report = "";
    //Inner time check
    private string _timeInGameRAMChange = "";
    private string _timeInGameFromSave = "";
    //Money
    private string _money = "0";
    //HP
    private string _hp = "0";

    /// <summary>
    /// Key for XORCipher. Changing it makes encoded money, HP and time strings that were already
    /// saved decode to different values.
    /// </summary>
    private const string _xorKey = "FLCOOL";

    /// <summary>
    /// Separates the fields in SaveInformation's output. A field value that contained this text
    /// would shift the indices LoadInformation reads.
    /// </summary>
    public const string SaveSplitter = "<SaveSplitLongRandom$@#@#>";

    /// <summary>
    /// True once the money shadow has been seeded, either by LoadInformation or by CheckRAM's first
    /// pass. CheckRAM copies live money only when no load has seeded it.
    /// </summary>
    private bool _loadedBySaveFile;
    #endregion

    #region Get-Set
    public byte SetIsCheaterByte
    {
        set
        {
            _isCheaterByte = value;
        }
    }
    public bool SetIsCheaterBool
    {
        set
        {
            _isCheaterBool = value;
        }
    }

    public uint SetHoneypot1
    {
        set
        {
            _honeypot1 = value;
        }
    }
    public int SetHoneypot2
    {
        set
        {
            _honeypot2 = value;
        }
    }
    public byte SetHoneypot3
    {
        set
        {
            _honeypot3 = value;
        }
    }
    public int SetHoneypot4
    {
        set
        {
            _honeypot4 = value;
        }
    }
    public int SetHoneypot5
    {
        set
        {
            _honeypot5 = value;
        }
    }
    public int SetHoneypot6
    {
        set
        {
            _honeypot6 = value;
        }
    }
    public float SetHoneypot7
    {
        set
        {
            _honeypot7 = value;
        }
    }
    public float SetHoneypot8
    {
        set
        {
            _honeypot8 = value;
        }
    }
    public float SetHoneypot9
    {
        set
        {
            _honeypot9 = value;
        }
    }
    public float SetHoneypot10
    {
        set
        {
            _honeypot10 = value;
        }
    }
    public float SetHoneypot11
    {
        set
        {
            _honeypot11 = value;
        }
    }
    public int SetHoneypot12
    {
        set
        {
            _honeypot12 = value;
        }
    }
    public int SetHoneypot13
    {
        set
        {
            _honeypot13 = value;
        }
    }
    #endregion

    private void Awake()
    {
        // Seeds the shadows as encoded money 0 and HP 100. Until SetHP or a load changes the HP
        // shadow, the HP check expects PlayerHealth.HP to be within 1 of 100.
        _money = XORCipher("0");
        _hp = XORCipher("100");
    }

    void Start()
    {
        _multiSceneManager = MultiSceneManager.Instance;
        _saveFileManager = GetComponent<SaveFileManager>();
        _player = Player.Instance;
        _playerHealth = _player.GetComponent<PlayerHealth>();

        StartCoroutine(CheckRAM());
    }

    private IEnumerator CheckRAM()
    {
        while (true)
        {
            // WaitForSecondsRealtime ignores timeScale, so the checks keep running while the game
            // is paused. A clean pass adds three more half-second waits, so a full cycle takes
            // about 2 seconds.
            yield return new WaitForSecondsRealtime(_checkCheatInRAMUpdate);
            if (_multiSceneManager.m_iMode == MultiSceneManager.Mode.Done)
            {
                if (!_loadedBySaveFile)
                {
                    SetMoney(_player.GetMoney);
                    _loadedBySaveFile = true;
                }
                // Once any flag is set, this also re-syncs all four flags, and the remaining
                // checks are skipped for good.
                if (!IsCheaterGeneral())
                {
                    yield return new WaitForSecondsRealtime(_checkCheatInRAMUpdate);
                    CheckInTimeGameRAM(_saveFileManager.InGameTime);
                    CheckHoneypots();
                    yield return new WaitForSecondsRealtime(_checkCheatInRAMUpdate);
                    CheckMoneyInGameSaveAndRAM();
                    yield return new WaitForSecondsRealtime(_checkCheatInRAMUpdate);
                    CheckHPInGameSaveAndRAM();
                }
            }
        }
    }

    #region Methods

    public void CheckHoneypots()
    {
        if (_honeypot1 != _honeypot1Check || _honeypot2 != _honeypot2Check || _honeypot3 != _honeypot3Check || _honeypot4 != _honeypot4Check || _honeypot5 != _honeypot5Check || _honeypot6 != _honeypot6Check || _honeypot7 != _honeypot7Check || _honeypot8 != _honeypot8Check || _honeypot9 != _honeypot9Check || _honeypot10 != _honeypot10Check || _honeypot11 != _honeypot11Check || _honeypot12 != _honeypot12Check || _honeypot13 != _honeypot13Check)
        {
            SetCheater(true);
        }
    }

    public bool IsCheaterGeneral()
    {
        if (_isCheaterInt == 0 && _isCheaterByte == 0 && _isCheaterBool == false && _isCheaterString == "false")
            return false;

        SetCheater(true);
        return true;
    }

    public void SetAsCheaterWithRepo(string repo)
    {
        _report = repo;
        SetCheater(true);
    }

    public void SetCheater(bool b)
    {
        _isCheaterBool = b;
        if (b)
        {
            _isCheaterInt = 1;
            _isCheaterByte = 1;
            _isCheaterString = "true";
        }
        else
        {
            _isCheaterInt = 0;
            _isCheaterByte = 0;
            _isCheaterString = "false";
        }
    }

    /// <summary>
    /// XORs each character with the key character at index i modulo the key length. Applying it
    /// twice gives back the input, so the same method encodes and decodes. For example, an
    /// 8-character input uses key indices 0 to 5 and then 0 and 1.
    /// </summary>
    public static string XORCipher(string data)
    {
        int dataLen = data.Length;
        int keyLen = _xorKey.Length;
        char[] output = new char[dataLen];

        for (int i = 0; i < dataLen; ++i)
        {
            output[i] = (char)(data[i] ^ _xorKey[i % keyLen]);
        }

        return new string(output);
    }


    private bool CheckHPInGameSaveAndRAM()
    {
        // A tolerance of 1 HP: with a shadow of 100, a live value of 99.5 passes and 98.9 flags.
        if (Mathf.Abs(GetHP() - _playerHealth.HP) > 1)
        {
            SetAsCheaterWithRepo("Cheater bcs of hp");
            return true;
        }
        return false;
    }

    public float GetHP()
    {
        return Utils.GetFloat(XORCipher(_hp));
    }

    public void SetHP(float f)
    {
        _hp = XORCipher(f.ToString());
    }

    public void ChangeMoney(int changeMoney)
    {
        // Decodes, adds and re-encodes. A negative change subtracts.
        int actialMoney = Utils.GetInt(XORCipher(_money));
        actialMoney += changeMoney;
        _money = XORCipher(actialMoney.ToString());
    }

    public void SetMoney(int money)
    {
        _money = XORCipher(money.ToString());
    }

    public int GetMoney()
    {
        return Utils.GetInt(XORCipher(_money));
    }

    private bool CheckMoneyInGameSaveAndRAM()
    {
        int moneyInSaveFile = GetMoney();
        // Requires an exact match between live money and the shadow.
        if (_player.GetMoney != moneyInSaveFile)
        {
            SetAsCheaterWithRepo("Cheater bcs of money");
            return true;
        }

        return false;
    }

    public void CheckInTimeGameRAM(float inTimeGame)
    {
        // A jump of more than 1000 between checks (about every 2 s) is flagged. Otherwise the
        // current time becomes the new reference. The first call only takes the reference.
        if (!string.IsNullOrEmpty(_timeInGameRAMChange) && Mathf.Abs(inTimeGame - GetTimeInGameForRAMCheck()) > 1000)
        {
            SetAsCheaterWithRepo("Cheater bcs Time in game (RAM)");
        }
        else
        {
            // Stores SaveFileManager's current time rather than the argument; from CheckRAM the
            // two are the same value.
            SetTimeINGameForRAMCheck(_saveFileManager.InGameTime);
        }
    }

    private bool CheckTimeInGameSave()
    {
        // Compares the live in-game time with the time captured at the last save. It is called
        // from LoadInformation, just after loading, when the two should agree to within 1000.
        float timeInTimeGameSaveFile = Utils.GetFloat(XORCipher(_timeInGameFromSave));

        if (Mathf.Abs(_saveFileManager.InGameTime - timeInTimeGameSaveFile) > 1000)
        {
            SetAsCheaterWithRepo("Cheater bcs Time in game (SaveFile)");
            return true;
        }
        return false;
    }

    public void SetTimeINGameForRAMCheck(float f)
    {
        _timeInGameRAMChange = XORCipher(f.ToString());
    }

    public float GetTimeInGameForRAMCheck()
    {
        // -1 means no reference has been taken yet.
        if (!string.IsNullOrEmpty(_timeInGameRAMChange))
            return Utils.GetFloat(XORCipher(_timeInGameRAMChange));
        else
            return -1;
    }

    #endregion

    #region Save-Load

    public string SaveInformation()
    {
        // Captures the current in-game time as the reference written into the save and checked by
        // CheckTimeInGameSave.
        _timeInGameFromSave = XORCipher(_saveFileManager.InGameTime.ToString());

        StringBuilder sb = new StringBuilder("");
        // This field order fixes the indices 0 to 7 read in LoadInformation, so the two must
        // change together. Time, money and HP are written still encoded.
        sb.Append(_isCheaterBool.ToString()); sb.Append(SaveSplitter);
        sb.Append(_isCheaterInt.ToString()); sb.Append(SaveSplitter);
        sb.Append(_isCheaterByte.ToString()); sb.Append(SaveSplitter);
        sb.Append(_isCheaterString); sb.Append(SaveSplitter);
        sb.Append(_report); sb.Append(SaveSplitter);
        sb.Append(_timeInGameFromSave); sb.Append(SaveSplitter);
        sb.Append(_money); sb.Append(SaveSplitter);
        sb.Append(_hp);
        return sb.ToString();
    }

    public void LoadInformation(string info)
    {
        // StringSplitOptions.None keeps empty fields, so an empty report still takes index 4.
        string[] parts = info.Split(new[] { SaveSplitter }, StringSplitOptions.None);

        Utils.CheckParamWithIndex(ref _isCheaterBool, parts, 0);
        Utils.CheckParamWithIndex(ref _isCheaterInt, parts, 1);
        Utils.CheckParamWithIndex(ref _isCheaterByte, parts, 2);
        Utils.CheckParamWithIndex(ref _isCheaterString, parts, 3);
        Utils.CheckParamWithIndex(ref _report, parts, 4);
        Utils.CheckParamWithIndex(ref _timeInGameFromSave, parts, 5);
        Utils.CheckParamWithIndex(ref _money, parts, 6);
        // When CheckParamWithIndex returns false for index 7, the HP shadow takes the live HP, so
        // the HP check below passes.
        if (!Utils.CheckParamWithIndex(ref _hp, parts, 7))
            _hp = XORCipher(_playerHealth.HP.ToString());

        if (IsCheaterGeneral())
            Utils.DebugRed("_C_");
        else
        {
            // The || stops at the first failing check, and that check records its own report.
            if (CheckTimeInGameSave() ||
                CheckMoneyInGameSaveAndRAM() ||
                CheckHPInGameSaveAndRAM())
            {
                Utils.DebugRed("_C_");
            }
            else
                Utils.DebugGreen("N_C_");
        }
        // Marks money as seeded so CheckRAM won't overwrite the loaded value. Clearing the time
        // reference makes the next time check only record the time.
        _loadedBySaveFile = true;
        _timeInGameRAMChange = "";
    }

    public void PostLoad()
    {
    }
    #endregion
}
