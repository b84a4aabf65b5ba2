// Stand-in for Unity's UnityEngine.Transform and RectTransform: the parent/child tree, sibling order,
// path Find, and positions as plain values (world position = parent's position + local position;
// no rotation or scale applied). RectTransform adds its size (sizeDelta) and the rect it spans, with
// its anchors together and its pivot at its centre (nothing moves them); its anchoredPosition is the
// local position's x and y, so moving the transform moves it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent is null ? value : value - m_Parent.position;
        }

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.m_Parent is not null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.m_Destroyed) p = null;
            if (ReferenceEquals(p, m_Parent)) return;
            for (var a = p; a is not null; a = a.m_Parent) if (ReferenceEquals(a, this)) return;
            var go = gameObject;
            bool was = go.activeInHierarchy;
            var world = position;
            if (m_Parent is not null) { go.m_Scene = root.gameObject.m_Scene; m_Parent.m_Children.Remove(this); }
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays) position = world;
            if (was != go.activeInHierarchy) Engine.HierarchyActiveChanged(go, !was);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_Children.Find(c => c.gameObject.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void SetAsLastSibling()
        {
            if (m_Parent is null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        public void Translate(Vector3 translation) => localPosition += translation;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);
        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * 0.5f;
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += d * 0.5f; }
        }
    }
}
