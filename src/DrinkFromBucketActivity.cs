/*
 * Declares an Activity with no members, so only base behaviour runs.
 */
using UnityEngine;

public class DrinkFromBucketActivity : Activity
{

}
