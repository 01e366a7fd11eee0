/*
 * Keeps one entry per registered animal pathfinder and handles their teleport requests one at a
 * time, in the order they were made. An animal is added through AddCustomAIPathToBase, then calls
 * SendTeleportRequest to get the next queue number and store where it was. Each Update picks the
 * pending entry with the lowest number and asks its pathfinder to check for a teleport place. On
 * success the entry goes back to idle; on failure it moves to the back of the queue with a fresh
 * position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimalsStuckHandler : BufferManager
{
    /// <summary>
    /// Queue state for one animal; a TeleportQueue of -1 means no pending request.
    /// </summary>
    private struct AnimalQueueInfo
    {
        public CustomAIPath AnimalCustomAIPath;
        public Vector3 PosWhenNeedHelp;
        public int TeleportQueue;

        public AnimalQueueInfo(CustomAIPath ai)
        {
            AnimalCustomAIPath = ai;
            PosWhenNeedHelp = Vector3.zero;
            TeleportQueue = -1; // IF IS -1 THEN SKIP QUEUE //
        }

        public void ResetQueueInfo()
        {
            PosWhenNeedHelp = Vector3.zero;
            TeleportQueue = -1;
        }
    }
    
    private List<AnimalQueueInfo> _queue = new List<AnimalQueueInfo>();

    protected override void Update()
    {
        QueueTeleportFindingUpdate();
        base.Update();
    }

    public void SendTeleportRequest(CustomAIPath animalCustomAIPath)
    {
        int operateIndex = _queue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);
        if (operateIndex == -1)
        {
            Debug.Log("OperateIndex wrong for: " + animalCustomAIPath.name);
            return;
        }
        
        if (_queue[operateIndex].TeleportQueue != -1) // if animal call again function SendTeleportRequest
            return;
        
        // Max covers idle entries at -1 as well, so the first request gets 0, and with 0 and 3
        // pending the next gets 4.
        int maxQueue = _queue.Max(x => x.TeleportQueue);
        // AnimalQueueInfo is a struct, so the list element is copied, edited and written back.
        AnimalQueueInfo operateOnInfo = _queue[operateIndex];
        operateOnInfo.TeleportQueue = maxQueue + 1;
        operateOnInfo.PosWhenNeedHelp = animalCustomAIPath.transform.position;
        _queue[operateIndex] = operateOnInfo;
    }

    private void QueueTeleportFindingUpdate()
    {
        int nearestQueueNeedTeleport = 9999;
        int operateIndex = -1;
        // Linear scan for the smallest non-negative queue number, so only one request is handled
        // per frame.
        for (int i = 0; i < _queue.Count; i++)
        {
            if(_queue[i].TeleportQueue < 0)
                continue;
            if (nearestQueueNeedTeleport > _queue[i].TeleportQueue)
            {
                nearestQueueNeedTeleport = _queue[i].TeleportQueue;
                operateIndex = i;
            }
        }
        
        if (operateIndex != -1)
        {
            AnimalQueueInfo operateOnInfo = _queue[operateIndex];
            CustomAIPath animalCustomAIPath = operateOnInfo.AnimalCustomAIPath;
            // A failed check sends the animal behind all others: with 2 and 5 pending and 2
            // failing, it gets 6.
            if (animalCustomAIPath.CheckPlaceTeleport(operateOnInfo.PosWhenNeedHelp))
                operateOnInfo.ResetQueueInfo();
            else
            {
                operateOnInfo.TeleportQueue = -1; // reset before calculate max value;
                int maxQueue = _queue.Max(x => x.TeleportQueue);
                operateOnInfo.TeleportQueue = maxQueue + 1;
                operateOnInfo.PosWhenNeedHelp = animalCustomAIPath.transform.position;
            }
            _queue[operateIndex] = operateOnInfo;
        }
    }

    public override void AddCustomAIPathToBase(CustomAIPath animalCustomAIPath)
    {
        // Null or destroyed components are ignored, and an animal already in the list is not added
        // twice.
        if(!animalCustomAIPath)
            return;
        
        int indexOnQueue = _queue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);
        if (indexOnQueue == -1)
        {
            AnimalQueueInfo animalInfo = new AnimalQueueInfo(animalCustomAIPath);
            _queue.Add(animalInfo);
        }
    }

    public override void RemoveCustomAIPathFromBase(CustomAIPath animalCustomAIPath)
    {
        // Removing an animal also drops any request it has pending.
        int indexUpdate = _queue.FindIndex(x => x.AnimalCustomAIPath == animalCustomAIPath);
        if(indexUpdate!=-1)
            _queue.RemoveAt(indexUpdate);
    }

    protected override void DebugUpdate()
    {
        // Rebuilt each frame while debug mode is on, one line per registered animal.
        _debug = null;
        foreach (var animalInfo in _queue)
        {
            var animalTransform = animalInfo.AnimalCustomAIPath.GetComponent<Transform>();
            _debug += $"name of Animal : {animalTransform.name}, transform inst ID: {animalTransform.GetInstanceID()}, " +
                      $"pathQ: {animalInfo.TeleportQueue}, Pos: {animalInfo.PosWhenNeedHelp} \n";
        }
    }
}
