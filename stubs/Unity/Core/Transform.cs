// Stand-in for UnityEngine's Transform and RectTransform: hierarchy and vector math, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;

        protected Transform() { }
        internal override void Attach(GameObject owner) { go = owner; owner.components.Insert(0, this); }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform == null ? lp : parentTransform.TransformPoint(lp);
            set => lp = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? lr : parentTransform.rotation * lr;
            set => lr = (parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied component by component and rotation is ignored, unlike Unity,
        /// which derives lossyScale from the whole world matrix. For a child turned 90° about Z
        /// under a parent scaled (2,1,1), this gives (2,1,1) where Unity reports about (1,2,1).
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? ls : Vector3.Scale(parentTransform.lossyScale, ls);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = FromTo(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = FromTo(Vector3.up, value); }

        static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            if (to.sqrMagnitude < 1e-12f) return Quaternion.identity;
            Vector3 a = from.normalized, b = to.normalized;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, a);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
                return Quaternion.AngleAxis(180f, axis);
            }
            Vector3 c = Vector3.Cross(a, b);
            return new Quaternion(c.x, c.y, c.z, 1f + d).normalized;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            v = Quaternion.Inverse(lr) * (v - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation) => Translate(translation, UnityEngine.Space.Self);
        public void Translate(Vector3 translation, UnityEngine.Space relativeTo)
            => position += relativeTo == UnityEngine.Space.World ? translation : TransformDirection(translation);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, UnityEngine.Space.Self);
        public void Rotate(Vector3 axis, float angle, UnityEngine.Space relativeTo)
        {
            if (relativeTo == UnityEngine.Space.Self) localRotation = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) { if (target != null) LookAt(target.position); }
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        // ---- hierarchy ----
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return children[index];
        }
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == parent) return true;
            return false;
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == this.parentTransform) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: cannot parent an object to its own child"); return; }
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = position, sc = lossyScale;
            Quaternion wr = rotation;
            if (parentTransform != null) StandInEngine.RemoveRef(parentTransform.children, this);
            parentTransform = (object)p == null || p.destroyed ? null : p;
            parentTransform?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                ls = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
            }
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive) StandInEngine.Activate(go);
            else if (wasActive && !isActive) StandInEngine.Deactivate(go);
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.FindIndex(c => ReferenceEquals(c, this));
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            List<Transform> l = parentTransform.children;
            StandInEngine.RemoveRef(l, this);
            l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal void CopyLocal(Transform from) { lp = from.lp; lr = from.lr; ls = from.ls; }
        internal void TakeLinks(Transform old)
        {
            CopyLocal(old);
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.FindIndex(c => ReferenceEquals(c, old))] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTransform = this;
            old.children.Clear();
        }
        internal static Transform Create() => new Transform();
    }

    public enum Space { World = 0, Self = 1 }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// This is just localPosition's x and y. In Unity, anchoredPosition is measured from the
        /// anchor reference point, so the two agree only when that point lies at the parent's
        /// pivot, as with centred anchors under a centred parent.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect => new Rect(-pivot.x * Size.x, -pivot.y * Size.y, Size.x, Size.y);

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        Vector2 ParentSize => parentTransform is RectTransform p ? p.Size : Vector2.zero;
        internal Vector2 Size => sizeDelta + Mul(anchorMax - anchorMin, ParentSize);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = sizeDelta;
            sd[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 min = anchorMin, max = anchorMax, sd = sizeDelta, ap = anchoredPosition;
            min[axis] = anchor; max[axis] = anchor; sd[axis] = size;
            ap[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchorMin = min; anchorMax = max; sizeDelta = sd; anchoredPosition = ap;
        }
        internal void CopyRect(RectTransform from) { anchorMin = from.anchorMin; anchorMax = from.anchorMax; pivot = from.pivot; sizeDelta = from.sizeDelta; }
    }
}
