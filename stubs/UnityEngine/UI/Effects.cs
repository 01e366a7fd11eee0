// Stand-in for the Unity engine: masks, mesh effects (Shadow, Outline), CanvasScaler and GraphicRaycaster; they hold their settings, and the raycaster finds nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
    }
}
