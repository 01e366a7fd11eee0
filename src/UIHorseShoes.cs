/*
 * An empty component: it declares no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHorseShoes : MonoBehaviour
{
   
}
