// Stand-in for Transform and RectTransform (Unity engine), written for the mods in this repo: hierarchy, positions without rotation, UI rect geometry.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform p;
        internal readonly List<Transform> kids = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => p; set => SetParent(value); }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public int GetSiblingIndex() => p == null ? 0 : p.kids.IndexOf(this);
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public void SetAsLastSibling()
        {
            if (p == null) return;
            p.kids.Remove(this);
            p.kids.Add(this);
        }

        /// <summary>
        /// Only position is kept when worldPositionStays is true in this stub; Unity also adjusts
        /// local rotation and scale so they stay the same in world space.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var pos = position;
            Link(parent);
            if (worldPositionStays) position = pos;
            if (go.activeInHierarchy) go.Wake();
        }

        internal void Link(Transform parent)
        {
            p?.kids.Remove(this);
            p = parent;
            p?.kids.Add(this);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.kids.Find(c => c.name == part)) == null) return null;
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.p)
                if (t == parent) return true;
            return false;
        }

        public virtual Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 lossyScale => p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);

        public Vector3 position
        {
            get => p == null ? localPosition : p.TransformPoint(localPosition);
            set
            {
                if (p == null) { localPosition = value; return; }
                var s = p.lossyScale;
                var d = value - p.position;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        public Vector3 TransformPoint(Vector3 position) => this.position + Vector3.Scale(lossyScale, position);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        Rect ParentRect => p is RectTransform r ? r.rect : default;

        public Rect rect
        {
            get
            {
                var ps = ParentRect.size;
                float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        Vector2 AnchorPoint()
        {
            var r = ParentRect;
            return new Vector2(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }

        public override Vector3 localPosition
        {
            get { var a = AnchorPoint() + anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
            set { anchoredPosition = (Vector2)value - AnchorPoint(); m_LocalPosition.z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        /// <summary>
        /// An array shorter than four throws here; Unity logs an error and returns without writing
        /// the corners.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
