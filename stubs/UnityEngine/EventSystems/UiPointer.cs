// Stand-in for the Unity engine: what the input module does when the pointer clicks a UI object or a key submits/cancels/moves; the host and the tests call it.
using UnityEngine.EventSystems;

namespace UnityEngine.StandIn
{
    public static class UiPointer
    {
        private static GameObject s_Hovered;

        private static EventSystem CurrentEventSystem { get { return EventSystem.current; } }

        /// <summary>The pointer moves onto target: exit goes to the objects it leaves, enter to those it comes onto (target and its parents).</summary>
        public static void Enter(GameObject target, PointerEventData data = null)
        {
            if (data == null)
                data = NewPointer(target);
            if (s_Hovered == target)
                return;
            var oldChain = Chain(s_Hovered);
            var newChain = Chain(target);
            foreach (GameObject go in oldChain)
                if (!newChain.Contains(go))
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
            s_Hovered = target;
            data.pointerEnter = target;
            foreach (GameObject go in newChain)
                if (!oldChain.Contains(go))
                    ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
        }

        /// <summary>
        /// A click on target with a mouse button as the input module makes it: enter, pointer down (the first handler up the
        /// hierarchy, which may select the object), pointer up and pointer click on the object that took the press.
        /// Returns the object that took the click, or null.
        /// </summary>
        public static GameObject Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null)
                return null;
            PointerEventData data = NewPointer(target);
            data.button = button;
            Enter(target, data);

            data.eligibleForClick = true;
            data.pressPosition = data.position;
            data.clickTime = Time.unscaledTime;
            data.clickCount = 1;
            data.rawPointerPress = target;

            GameObject pressHandler = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            if (pressHandler == null)
                pressHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            // Pressing where nothing takes the press clears the selection.
            if (pressHandler == null && CurrentEventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(target) == null)
                CurrentEventSystem.SetSelectedGameObject(null, data);
            data.pointerPress = pressHandler;

            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            GameObject clicked = null;
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                clicked = data.pointerPress;
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            return clicked;
        }

        /// <summary>The pointer leaves whatever it is over.</summary>
        public static void Exit()
        {
            Enter(null);
        }

        /// <summary>The submit key on the selected object (or on target, if given).</summary>
        public static bool Submit(GameObject target = null)
        {
            GameObject go = target ?? (CurrentEventSystem != null ? CurrentEventSystem.currentSelectedGameObject : null);
            return ExecuteEvents.Execute(go, new BaseEventData(CurrentEventSystem), ExecuteEvents.submitHandler);
        }

        /// <summary>The cancel key on the selected object (or on target, if given).</summary>
        public static bool Cancel(GameObject target = null)
        {
            GameObject go = target ?? (CurrentEventSystem != null ? CurrentEventSystem.currentSelectedGameObject : null);
            return ExecuteEvents.Execute(go, new BaseEventData(CurrentEventSystem), ExecuteEvents.cancelHandler);
        }

        /// <summary>A navigation key (arrow or stick) on the selected object.</summary>
        public static bool Move(MoveDirection direction)
        {
            EventSystem es = CurrentEventSystem;
            if (es == null || es.currentSelectedGameObject == null)
                return false;
            var data = new AxisEventData(es) { moveDir = direction };
            switch (direction)
            {
                case MoveDirection.Left: data.moveVector = new Vector2(-1, 0); break;
                case MoveDirection.Right: data.moveVector = new Vector2(1, 0); break;
                case MoveDirection.Up: data.moveVector = new Vector2(0, 1); break;
                case MoveDirection.Down: data.moveVector = new Vector2(0, -1); break;
            }
            return ExecuteEvents.Execute(es.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }

        internal static void Reset() { s_Hovered = null; }

        private static PointerEventData NewPointer(GameObject target)
        {
            var data = new PointerEventData(CurrentEventSystem) { pointerId = -1, position = Input.mousePosition };
            RaycastResult hit = new RaycastResult { gameObject = target, screenPosition = data.position };
            data.pointerCurrentRaycast = hit;
            data.pointerPressRaycast = hit;
            return data;
        }

        // The object and its parents up to the root.
        private static System.Collections.Generic.List<GameObject> Chain(GameObject target)
        {
            var list = new System.Collections.Generic.List<GameObject>();
            Transform t = target != null ? target.transform : null;
            while (t != null)
            {
                list.Add(t.gameObject);
                t = t.parent;
            }
            return list;
        }
    }
}
