using System;

using UnityEngine;

/// <summary>
/// Is used by Player via AddToDatabase and RemoveFromDatabase to keep track of objects around him. 
/// Is begin created with the desired amount of objects to save to keep the optimalization in mind.
/// To accept the old objects, the _objects need to have a special size.
/// </summary>
public class EfficientDatabase<T>
{
    private T[] _objects;

    private int _numberOfObjects = 0;
    /// <summary>
    /// Returns the backing array itself, full capacity, so callers must stop at GetNumberOfObjects.
    /// </summary>
    public T[] GetObjects { get => _objects; }
    public int GetNumberOfObjects { get => _numberOfObjects; }
    public Action OnError;

    private bool _errorSent = false;

    private int _maxNumberOfObjects = 500;
    public int GetMaxNumberOfObjects { get => _maxNumberOfObjects; }

    private string _customLogError = "";

    public T this[int i]
    {
        get => _objects[i];
    }


    /// <summary>
    /// Capacity is fixed here, and the array is never resized afterwards.
    /// </summary>
    public EfficientDatabase(int maxNumberOfObjects, string customLogError = "")
    {
        _customLogError = customLogError;
        _maxNumberOfObjects = maxNumberOfObjects;
        _objects = new T[_maxNumberOfObjects];
    }

    /// <summary>
    /// Adds given containder to first empty place in database
    /// </summary>
    /// <param name="containerOwner"></param>
    public void AddToDatabase(T containerOwner)
    {
        // Past capacity the new object is dropped. The error callback and log fire only once per
        // instance, and the count is clamped back to the maximum.
        _numberOfObjects++;
        if (_numberOfObjects > _maxNumberOfObjects)
        {
            if (!_errorSent)
            {
                _errorSent = true;
               
                OnError?.Invoke();

                if (string.IsNullOrEmpty(_customLogError))
                {
                    Debug.LogError($"There is more than {_maxNumberOfObjects} or something else is wrong");
                }
                else
                {
                    Debug.LogError($"{_customLogError}.     {_maxNumberOfObjects}");
                }

            }
        }
        else
        {
            // Appends at the end of the packed range. No duplicate check is done, so the same
            // object can be stored twice.
            _objects[_numberOfObjects - 1] = containerOwner;
        }

        // Undoes the increment made on overflow, so the count never exceeds capacity.
        _numberOfObjects = Utils.ClampInt(_numberOfObjects, 0, _maxNumberOfObjects);
    }

    /// <summary>
    /// Remove given container from database and move all container that came after the one that needs to be removed to the front
    /// </summary>
    /// <param name="containerOwner"></param>
    public void RemoveFromDatabase(T containerOwner)
    {
        if (_numberOfObjects == 0)
        {
            return;
        }

        bool shifting = false;

        for (int i = 0; i < _objects.Length; i++)
        {

            if (shifting)
            {
                _objects[i - 1] = _objects[i];

                // the one right after foundItem is moved to its place and the instance of the one it leftover after move will be destroyed later on
            }
            else if (_objects[i].Equals(containerOwner))
            {
                _objects[i] = default(T);

                shifting = true;
            }

            // Stops at the last live index so that default slots past the count are never
            // compared.
            if (i >= _numberOfObjects - 1)
            {
                break;
            }
        }

        if (shifting)
        {
            _objects[_numberOfObjects - 1] = default(T);

            _numberOfObjects--;
        }
    }

    /// <summary>
    /// Remove container at given index from database and move all container that came after it to the front
    /// </summary>
    /// <param name="index"></param>
    public void RemoveFromDatabaseAtIndex(int index)
    {
        if (_numberOfObjects == 0)
        {
            return;
        }       
        if(_numberOfObjects - 1 < index)
        {
            return;
        }

        bool shifting = false;

        for (int i = 0; i < _objects.Length; i++)
        {
            if (shifting)
            {
                _objects[i - 1] = _objects[i];

                // the one right after foundItem is moved to its place and the instance of the one it leftover after move will be destroyed later on
            }
            else if (index == i)
            {
                _objects[i] = default(T);

                shifting = true;
            }

            if (i >= _numberOfObjects - 1)
            {
                break;
            }
        }

        if (shifting)
        {
            _objects[_numberOfObjects - 1] = default(T);

            _numberOfObjects--;
        }
    }

    /// <summary>
    /// Clears the database - if there are more items in the database than filled, it will clear all items
    /// </summary>
    /// <param name="all"></param>
    public void ClearDatabase(bool all = true)
    {
        if (all)
        {
            for (int i = 0; i < _maxNumberOfObjects; i++)
            {
                _objects[i] = default(T);
            }
        }
        else
        {
            for (int i = 0; i < _numberOfObjects; i++)
            {
                _objects[i] = default(T);
            }
        }
        _numberOfObjects = 0;
    }

    /// <summary>
    /// Returns tru if one of the objects is the same as the one given in a parameter
    /// </summary>
    public bool Contains(T objectToFind)
    {
        // Only live entries are compared, using Equals.
        for (int i = 0; i < _numberOfObjects; i++)
        {
            if (_objects[i].Equals(objectToFind))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks the live entries once and does nothing with them; used by OBRARIATest for timing.
    /// </summary>
    public void TestIterate()
    {
        for (int i = 0; i < _numberOfObjects; i++)
        {
            T obj = _objects[i];
        }
    }
}
