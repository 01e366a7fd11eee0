/*
 * Ticks every registered ExtremeGuard in slices of 15 per frame after a startup delay, walking the
 * database array round-robin. It also refreshes all their awake positions after a save is loaded.
 * Entries enter and leave through AddToBase and RemoveFromBase.
 */
using UnityEngine;

public class ExtremeGuardManager : MonoBehaviour
{
    public static ExtremeGuardManager Instance;
    
    private EfficientDatabase<ExtremeGuard> _extremeDataBase;
    private ExtremeGuard[] _extremeGuardObjects;
    private const int _checkPerFrame = 15;
    private int _iterator = 0;
    private const int _maxObjects = 40000;
    private const int _framesDelayed = 100;
    private int _frames = 0;

    void Awake()
    {
        Instance = this;
        _extremeDataBase = new EfficientDatabase<ExtremeGuard>(_maxObjects, "Too many extreme gurads in manager");
        _extremeGuardObjects = _extremeDataBase.GetObjects;
    }

    private void Start()
    {
        var saveFileManager = SaveFileManager.Instance;
        // Re-reads positions each time loading finishes.
        saveFileManager.OnPostLoad += ResfreshAll;
    }

    // Update is called once per frame
    void Update()
    {
        // The first 101 frames are skipped: _frames climbs from 0 to 100 while the check holds,
        // and ticking starts once it reaches 101.
        if(_framesDelayed >= _frames)
        {
            _frames++;
            return;
        }

        var count = _extremeDataBase.GetNumberOfObjects;
        int max = _iterator + _checkPerFrame;

        // Example with 40 entries: successive frames tick 0–14, then 15–29, then 30–39, and the
        // iterator wraps to 0.
        max = Mathf.Clamp(max, 0, count);

        for (var i = _iterator; i < max; i++)
        {
            // Empty slots are skipped.
            if (_extremeGuardObjects[i] != null)
            {
                _extremeGuardObjects[i].Tick();
            }
        }

        _iterator = max;

        if(_iterator >= count)
        {
            _iterator = 0;
        }
    }

    public void AddToBase(ExtremeGuard eg)
    {
        _extremeDataBase.AddToDatabase(eg);
    }

    public void RemoveFromBase(ExtremeGuard eg)
    {
        _extremeDataBase.RemoveFromDatabase(eg);
    }


    public void ResfreshAll()
    {
        var count = _extremeDataBase.GetNumberOfObjects;

        for (var i = 0; i < count; i++)
        {
            if (_extremeGuardObjects[i] != null)
            {
                _extremeGuardObjects[i].RefreshAwakePos();
            }
        }
    }
}
