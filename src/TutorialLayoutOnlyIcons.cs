/*
 * A layout variant whose enable behaviour is only the base TutorialLayout's.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TutorialLayoutOnlyIcons : TutorialLayout
{
    protected override void OnEnable()
    {
        base.OnEnable();
    }
}
