/*
 * Adds no behavior; the component serves only by being present.
 */
using UnityEngine;

public class VeryVeryVerySmallTree : MonoBehaviour
{
   
}
