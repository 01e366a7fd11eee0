/*
 * Shows short notification messages in a fixed pool of reusable Twitt objects that slide between
 * an off-screen resting point and stacked on-screen slots. ShowMessage and its delayed or
 * localized variants only enqueue text, after a per-category cooldown check. Each Update ticks the
 * category cooldowns, lerps every twitt toward its target and gives at most one queued message to
 * a twitt reporting IsReadyToUse, marking the first free slot index as taken. When a twitt raises
 * OnFree, its slot is cleared, the occupied slots are reindexed and a release timer restarts,
 * which CanBeReleased exposes. StartInit fills the pool and the slot list, so it must run before
 * Update.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

public class GUITwitter : GUIWindow {

    [SerializeField] Twitt _twittPrefab;
    [SerializeField] Transform _placeToShowTwitts;
    /// <summary>
    /// Maps the normalized distance (0 to 1) between a twitt and the resting point to the speed
    /// passed to LerpToPosition.
    /// </summary>
    [SerializeField] AnimationCurve _speedDependOfDistanceToDefPos;
    [SerializeField] AudioSource _audioSource;
    [SerializeField] CategorySprite[] _categoriesSprites;

    private List<Twitt> _twitts = new List<Twitt>();
    /// <summary>
    /// One flag per slot index, true while occupied; built in StartInit in step with _twitts.
    /// </summary>
    private List<bool> _posIndex = new List<bool>();
    /// <summary>
    /// Messages accepted by ShowMessage but not yet on screen; UpdateMassagesInQueue takes at most
    /// one per frame.
    /// </summary>
    private Queue<(string text, string category)> _messageQueue = new Queue<(string, string)>();

    /// <summary>
    /// Anchored position that free twitts return to, and the origin for the speed-curve distance.
    /// </summary>
    private Vector2 _defaultPosForTwitt = new Vector2(1000,0);

    /// <summary>
    /// Keeps falling every frame; OnFreePositionOfTwitt resets it to _timerRelease, so
    /// CanBeReleased is false for 1.5 seconds after a slot frees.
    /// </summary>
    private float _timeLeftRelease = -1;
    /// <summary>
    /// Below zero means a new sound may be scheduled; once one is, this is set to _timerAudio.
    /// </summary>
    private float _timeLeftAudio = -1;
    private const float _timerRelease = 1.5f;

    /// <summary>
    /// Slot i sits at y = _startY - _diff * i, so the three slots sit at y = 120, 40 and -40.
    /// </summary>
    private const float _startY = 120;
    private const float _diff = 80;

    private const int _maxNumberInView = 3;
    private const float _timerAudio = 1;

    private const bool _debugMode = false;

    /// <summary>
    /// Compared with the last frame's value so SetActive runs only on the frame the flag flips.
    /// </summary>
    bool _enableVisuals = true;
    bool _enableVisualsFromLastFrame = true;

    List<Image> _debugImages = new List<Image>();
    
    /// <summary>
    /// The twitter never reports itself as an open window, whatever its active state.
    /// </summary>
    public override bool IsOpened => false;

    public bool SetEnableVisuals { set => _enableVisuals = value; }

    public bool GetEnableVisuals { get => _enableVisuals; }

    public override void StartInit()
    {
        base.StartInit();

        // Each pass makes one debug backdrop and one twitt for slot i; SetAsFirstSibling keeps the
        // backdrops behind the twitts.
        for (int i = 0; i < _maxNumberInView; i++)
        {
            GameObject dbg = new GameObject($"Debug Image {i}");
            dbg.transform.SetParent(_placeToShowTwitts);
            dbg.transform.SetAsFirstSibling();
            dbg.AddComponent<CanvasRenderer>();
            Image image = dbg.AddComponent<Image>();
            _debugImages.Add(image);
            dbg.GetComponent<RectTransform>().sizeDelta = new Vector2(315, _diff);
            dbg.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _startY - _diff * i);

            GameObject twitt = Instantiate(_twittPrefab.gameObject, Vector3.zero, Quaternion.identity);
            twitt.transform.SetParent(_placeToShowTwitts);
            twitt.GetComponent<RectTransform>().anchoredPosition = _defaultPosForTwitt;
            // SetParent keeps the world scale by default, so the local scale is reset to one
            // afterwards.
            twitt.transform.localScale = Vector3.one;
            Twitt tw = twitt.GetComponent<Twitt>();
            tw.GUITwitter = this;
            // Lets a twitt hand its slot index back through OnFreePositionOfTwitt.
            tw.OnFree += OnFreePositionOfTwitt;
            _twitts.Add(tw);
            // The flag is added before ActivatePosIndex, which indexes into the list.
            _posIndex.Add(false);
            ActivatePosIndex(i,false);
        }
    }

    private void Update()
    {
        // Debug backdrops are hidden again at the start of every frame.
        foreach (var item in _debugImages)
        {
            item.gameObject.SetActive(false);
        }

        float deltaTime = Time.deltaTime;
        // Cooldowns tick first, then the motion step, then at most one queued message is shown.
        UpdateAllCooldowns(deltaTime);
        UpdateMessageInSight();
        UpdateMassagesInQueue();

        // The audio timer stops once below zero; the release timer keeps falling without a bound.
        if (_timeLeftAudio >= 0)
        {
            _timeLeftAudio -= deltaTime;
        }
        _timeLeftRelease -= deltaTime;
    }

    public void UpdateAllCooldowns(float deltaTime)
    {
        for (int i = 0; i < _categoriesSprites.Length; i++)
        {
            // Indexing the array changes the stored struct; a foreach copy would not. A fresh
            // entry has _coolDown 0, which is not ready, so it becomes ready after its first tick.
            if (!_categoriesSprites[i].ReadyToGo())
            {
                _categoriesSprites[i].UpdateCoolDown(deltaTime);
            }
        }
    }

    public void UpdateMessageInSight()
    {
        bool visualsChanged = _enableVisualsFromLastFrame != _enableVisuals;
        foreach (var item in _twitts)
        {
            if (visualsChanged)
            {
                item.gameObject.SetActive(_enableVisuals);
            }

            // Clamped to 0–1000 and scaled to 0–1; for example a twitt at (0, 120) is about 1007
            // away, which clamps to 1000 and gives 1.0.
            float distance = Mathf.Clamp(Vector2.Distance(item.GetRectTransform.anchoredPosition, _defaultPosForTwitt), 0, 1000) / 1000f;
            float speed = _speedDependOfDistanceToDefPos.Evaluate(distance);

            if (item.GetIsFree)
            {
                item.LerpToPosition(_defaultPosForTwitt, speed);
            }
            else
            {
                // Occupied twitts move to x = 0 at their slot's y.
                float y = _startY - item.GetPosIndex * _diff;
                item.LerpToPosition(new Vector2(0, y), speed);
            }
        }
        _enableVisualsFromLastFrame = _enableVisuals;
    }

    public void ShowLocalizedMessageWithDelay(string message, string category, float delaySeconds)
    {
        StartCoroutine(ShowLocalizedWithDelay(message, category, delaySeconds));
    }

    public void ShowMessageWithDelay(string message, string category, float delaySeconds)
    {
        StartCoroutine(ShowWithDelay(message, category, delaySeconds));
    }

    private IEnumerator ShowWithDelay(string message, string category, float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowMessage(message, category);
    }

    private IEnumerator ShowLocalizedWithDelay(string message, string category, float delay)
    {
        yield return new WaitForSeconds(delay);
        ShowLocalizedMessage(message, category);
    }

    public void ShowLocalizedMessage(string message, string category = null)
    {
        ShowMessage(LocalizedTexts.Get(message), category);
    }

    public void ShowMessage(string message, string category = null)
    {
        // Messages arriving while a save is loading are dropped, not queued.
        if (!SaveFileManager.IsLoading)
        {
            if (category != null)
            {
                // The first matching category decides: on cooldown the message is discarded,
                // otherwise a 5-second cooldown starts. A null or unmatched category skips the
                // check and is always queued.
                for (int i = 0; i < _categoriesSprites.Length; i++)
                {
                    if (category == _categoriesSprites[i].Category)
                    {
                        if (_categoriesSprites[i].ReadyToGo())
                        {
                            _categoriesSprites[i].ResetCoolDown();
                            break;
                        }
                        else return; //cooldown
                    }
                }
            }

            _messageQueue.Enqueue((message, category));
        }
    }

    private void UpdateMassagesInQueue()
    {
        if (_messageQueue.Count > 0)
        {
            int index = GetFreeTwitt();
            if (index != -1)
            {
                var mes = _messageQueue.Dequeue();
                var twitt = _twitts[index];
                // The first unoccupied slot receives the message.
                int posInex = _posIndex.FindIndex(x => x == false);
                twitt.SetMessage(mes.text, posInex);
                Sprite sprite = FindSpriteByCategory(mes.category);
                var color = FindColorByCategory(mes.category);
                twitt.SetIcon(sprite, color);
                ActivatePosIndex(posInex, true);
                PlaySoundWithRandomPitch();
            }
        }
    }

    private void PlaySoundWithRandomPitch()
    {
        // At most one sound is scheduled per _timerAudio window; it plays _timerAudio seconds
        // later at a pitch between 0.95 and 1.05.
        if (_timeLeftAudio < 0)
        {
            StartCoroutine(DelayedSound());
            _timeLeftAudio = _timerAudio;
        }
    }

    private IEnumerator DelayedSound()
    {
        yield return new WaitForSeconds(_timerAudio);
        _audioSource.pitch = Random.Range(0.95f, 1.05f);
        _audioSource.Play();
    }

    private void ActivatePosIndex(int index, bool b)
    {
        _posIndex[index] = b;
    }

    private int GetFreeTwitt()
    {
        for (int i = 0; i < _twitts.Count; i++)
        {
            if (_twitts[i].IsReadyToUse) return i;
        }
        return -1;
    }

    public bool CanBeReleased()
    {
        return _timeLeftRelease < 0;
    }

    private void OnFreePositionOfTwitt(int posIndex)
    {
        ActivatePosIndex(posIndex, false);

        // Slots are walked in ascending order; each occupied twitt above slot 0 has its old flag
        // cleared, calls GoUpInHierarchy, and then has the index it reports afterwards marked as
        // taken.
        for (int i = 0; i < _posIndex.Count; i++)
        {
            foreach (var item in _twitts)
            {
                if (item.GetPosIndex == i && item.GetPosIndex > 0 && !item.GetIsFree)//если позиция еще занята
                {
                    ActivatePosIndex(item.GetPosIndex, false);
                    item.GoUpInHierarchy();
                    ActivatePosIndex(item.GetPosIndex, true);
                }
            }
        }
        _timeLeftRelease = _timerRelease;
    }

    public Sprite FindSpriteByCategory(string category)
    {
        foreach (var item in _categoriesSprites)
        {
            if (item.Category == category) return item.Sprite;
        }
        // Unknown categories get no sprite; FindColorByCategory falls back to white.
        return null;
    }

    public Color FindColorByCategory(string category)
    {
        foreach (var item in _categoriesSprites)
        {
            if (item.Category == category) return item.Color;
        }
        return Color.white;
    }

    /// <summary>
    /// Per-category icon, tint and rate limit; after a message in this category is queued, further
    /// ones are discarded for _timer (5) seconds.
    /// </summary>
    [System.Serializable]
    public struct CategorySprite
    {
        public string Category;
        public Sprite Sprite;
        public Color Color;
        private float _coolDown;
        private const float _timer = 5;

        public bool ReadyToGo()
        {
            return _coolDown < 0;
        }

        public void UpdateCoolDown(float deltaTime)
        {
            _coolDown -= deltaTime;
        }

        public void ResetCoolDown()
        {
            _coolDown = _timer;
        }
    }
}
