/*
 * Shows item gain and loss popups in the GUI using a pool of six AlphaLabel instances.
 * RefreshNumberOfItems queues a request, Update dequeues one every 0.35 s, and UpdateQueue puts it
 * on the first inactive pooled label. A label becomes available again once its object is inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// This class handles prefab creations and movement per an item amount in gui
/// </summary>
public class InfoAmountItemsInventory : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last instance to awake wins.
    /// </summary>
    public static InfoAmountItemsInventory Instance;
    [SerializeField]
    private GameObject _alphaLabelPrefab = null;
    private const int _labelsToInstantiate = 6;
    private const float _timer = 0.35f;
    private float _timeLeft;
    private AlphaLabel[] _alphaLabels { get; set; }

    private void Awake()
    {
        Instance = this;

        // The pool is built once, and every label starts inactive.
        _alphaLabels = new AlphaLabel[_labelsToInstantiate];
        for (int i = 0; i < _labelsToInstantiate; ++i)
        {
            _alphaLabels[i] = Instantiate(_alphaLabelPrefab, transform).GetComponent<AlphaLabel>();
            _alphaLabels[i].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        _timeLeft -= Time.deltaTime;

        // Shows at most one label per 0.35 s; since _timeLeft starts at 0, the first request shows
        // at once. Example: three requests in the same frame appear at 0, 0.35 and 0.7 s.
        if (_labelQueue.Count > 0 && _timeLeft < 0f)
        {
            UpdateQueue();
            _timeLeft = _timer;
        }
    }

    private void UpdateQueue()
    {
        InfoLabel infoLabel = _labelQueue.Dequeue();

        GameObject labelGO = FindFreeLabe(out int indexNumber);
        _alphaLabels[indexNumber].Setup(infoLabel);
        labelGO.SetActive(true);
    }

    public void RefreshNumberOfItems(Sprite itemIcon, int numberToShow, bool isAdding = true)
    {
        // Zero amounts are dropped; the number and the isAdding flag are stored as given.
        if (numberToShow == 0)
            return;

        _labelQueue.Enqueue(new InfoLabel(itemIcon, numberToShow, isAdding));
    }

    /// <summary>
    /// Returns the first inactive label in index order, or null with index -1 when all six are
    /// active.
    /// </summary>
    private GameObject FindFreeLabe(out int index)
    {
        for (int i = 0; i < _alphaLabels.Length; i++)
        {
            GameObject child = _alphaLabels[i].gameObject;
            if (!child.activeSelf)
            {
                index = i;
                return child;
            }
        }

        Debug.LogError("No Free label");
        index = -1;
        return null;
    }

    public struct InfoLabel
    {
        public Sprite Icon;
        public int NumberOfItems;
        public bool IsPlus;

        public InfoLabel(Sprite icon, int numberOfItems, bool isPlus = true)
        {
            Icon = icon;
            NumberOfItems = numberOfItems;
            IsPlus = isPlus;
        }
    }

    /// <summary>
    /// A FIFO queue, so labels appear in the order they were requested.
    /// </summary>
    private Queue<InfoLabel> _labelQueue = new Queue<InfoLabel>();
}
