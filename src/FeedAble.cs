/*
 * Marks an object as interactive without offering any interaction, and caches the player on Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeedAble : MonoBehaviour, IInteractive
{
    private Player player;
    private void Start()
    {
        player = Player.Instance;

    }


    public  void GetInteractions(List<Interaction> list)
    {

    }
}
