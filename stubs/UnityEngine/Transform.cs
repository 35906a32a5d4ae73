// Stand-in for UnityEngine.Transform, RectTransform and RectTransformUtility (Unity's engine API): plain C#
// that runs the game scripts here. Positions are plain sums of the local positions up the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_Parent;
        Vector3 m_LocalPosition;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return children[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself.");
                    return;
                }
            }
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            if (m_Parent != null)
            {
                m_Parent.children.Remove(this);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                // Only the world position is restored here, while Unity also keeps the world
                // rotation and scale.
                position = world;
            }
            bool now = gameObject.activeInHierarchy;
            if (now && !was)
            {
                Lifecycle.Activate(gameObject);
            }
            else if (was && !now)
            {
                Lifecycle.Deactivate(gameObject);
            }
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 position
        {
            // Parent rotation and scale are not applied here, unlike Unity, which transforms the
            // local position by them.
            get { return m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
            set { m_LocalPosition = m_Parent == null ? value : value - m_Parent.position; }
        }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles { get; set; }

        public Vector3 eulerAngles
        {
            // Parent angles are added component by component here, whereas Unity composes the
            // rotations.
            get { return m_Parent == null ? localEulerAngles : m_Parent.eulerAngles + localEulerAngles; }
            set { localEulerAngles = m_Parent == null ? value : value - m_Parent.eulerAngles; }
        }

        // A snapshot, so destroying or moving children while iterating is safe.
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            localScale = source.localScale;
            localEulerAngles = source.localEulerAngles;
        }
    }

    public sealed class RectTransform : Transform
    {

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                // Built from sizeDelta and pivot alone, unlike Unity, where anchors that differ
                // also stretch the rect with the parent's size.
                return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
            }
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            var rt = source as RectTransform;
            if (rt != null)
            {
                sizeDelta = rt.sizeDelta;
                pivot = rt.pivot;
                anchorMin = rt.anchorMin;
                anchorMax = rt.anchorMax;
            }
        }
    }

    public static class RectTransformUtility
    {
        // Screen position of a RectTransform = sum of the anchored positions up the chain.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            // The camera is ignored and the result is always true here, while Unity returns false
            // when the point misses the rectangle's plane.
            Vector2 origin = rect.position;
            localPoint = new Vector2(screenPoint.x - origin.x, screenPoint.y - origin.y);
            return true;
        }
    }
}
