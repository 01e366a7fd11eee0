/*
 * Declares an Activity subclass that adds no behaviour of its own.
 */
using UnityEngine;

public class TakeLogFromStockActivity : Activity
{
}
