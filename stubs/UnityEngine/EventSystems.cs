// Stand-in for UnityEngine.EventSystems (Unity's UI event system): plain C# that runs the game scripts here.
// EventSystem.Tap (stand-in only) delivers a tap the way a raycast hit on the target would.
using System;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        // Stand-in only: when every raycast filter on the target accepts the point, sends pointer down, up and
        // click to the target's handler components. Returns whether any handler got the tap.
        public static bool Tap(GameObject target, Vector2 screenPoint)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in target.components.ToArray())
            {
                var filter = c as ICanvasRaycastFilter;
                var behaviour = c as Behaviour;
                if (filter == null || (behaviour != null && !behaviour.isActiveAndEnabled))
                {
                    continue;
                }
                bool valid;
                try
                {
                    valid = filter.IsRaycastLocationValid(screenPoint, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    valid = false;
                }
                if (!valid)
                {
                    return false;
                }
            }
            var data = new PointerEventData(null) { position = screenPoint };
            bool delivered = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            delivered |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            delivered |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return delivered;
        }

        static bool Send<T>(GameObject target, Action<T> call) where T : class
        {
            bool sent = false;
            foreach (Component c in target.components.ToArray())
            {
                var handler = c as T;
                var behaviour = c as Behaviour;
                if (handler == null || !target.activeInHierarchy || (behaviour != null && !behaviour.isActiveAndEnabled))
                {
                    continue;
                }
                sent = true;
                try
                {
                    call(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return sent;
        }
    }
}
