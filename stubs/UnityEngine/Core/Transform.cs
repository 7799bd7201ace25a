// Stand-in for UnityEngine's Transform and RectTransform: parent/children, sibling order, path Find, local and
// world position/rotation/scale composed through the parents, directions, point conversions, LookAt, Rotate;
// RectTransform's anchors, pivot, sizeDelta, anchoredPosition, offsets and rect.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the hierarchy as a parent reference plus an ordered child list, and stores only local
    /// position, rotation and scale. Every world value is worked out on each read by walking up the
    /// parents, and world setters convert back into local values through the parent. SetParent with
    /// worldPositionStays records the world position, rotation and lossy scale before relinking and
    /// writes them back afterwards.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentRef;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        // ---- hierarchy ----
        public Transform parent
        {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef)
            {
                return;
            }
            for (Transform t = p; t != null; t = t.parentRef)
            {
                if (t == this)
                {
                    World.LogError("SetParent: cannot make " + name + " a child of its own descendant");
                    return;
                }
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            SceneData scene = go.RootScene;
            SetParentRaw(p);
            if (p == null)
            {
                go.sceneData = scene;
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                m_LocalScale = VMath.Div(scale, ps);
            }
            World.RefreshTree(go);
        }

        internal void SetParentRaw(Transform p)
        {
            if (parentRef != null)
            {
                parentRef.children.Remove(this);
            }
            parentRef = p;
            if (p != null)
            {
                p.children.Add(this);
            }
        }

        /// <summary>Swaps this Transform for another (AddComponent&lt;RectTransform&gt; on a plain object).</summary>
        internal void ReplaceWith(Transform other)
        {
            other.go = go;
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.parentRef = parentRef;
            if (parentRef != null)
            {
                parentRef.children[parentRef.children.IndexOf(this)] = other;
            }
            other.children = children;
            foreach (Transform c in children)
            {
                c.parentRef = other;
            }
            children = new List<Transform>();
            parentRef = null;
            go.components[0] = other;
            destroyed = true;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null)
                {
                    t = t.parentRef;
                }
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            }
            return children[index];
        }

        /// <summary>Finds a descendant by name or by a path "A/B/C" below this Transform.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public int GetSiblingIndex() => parentRef == null ? World.RootIndex(this) : parentRef.children.IndexOf(this);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // ---- local values ----
        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----
        public Vector3 position
        {
            get { return parentRef == null ? m_LocalPosition : parentRef.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef == null ? m_LocalRotation : parentRef.rotation * m_LocalRotation; }
            set { m_LocalRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale => parentRef == null ? m_LocalScale : VMath.Mul(parentRef.lossyScale, m_LocalScale);

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            set { rotation = VMath.LookRotation(value, new Vector3(0f, 1f, 0f)); }
        }

        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * VMath.Mul(m_LocalScale, p);
            return parentRef == null ? v : parentRef.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentRef == null ? p : parentRef.InverseTransformPoint(p);
            return VMath.Div(Quaternion.Inverse(m_LocalRotation) * VMath.Sub(v, m_LocalPosition), m_LocalScale);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = VMath.Sub(worldPosition, position);
            if (VMath.Length(dir) > 1e-6f)
            {
                rotation = VMath.LookRotation(dir, worldUp);
            }
        }

        /// <summary>Rotates by Euler angles in local space.</summary>
        public void Rotate(Vector3 eulers)
        {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set
            {
                Vector2 a = anchoredPosition;
                m_AnchorMin = value;
                anchoredPosition = a;
            }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set
            {
                Vector2 a = anchoredPosition;
                m_AnchorMax = value;
                anchoredPosition = a;
            }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                Vector2 a = anchoredPosition;
                m_SizeDelta = value;
                anchoredPosition = a;
            }
        }

        /// <summary>The pivot's position relative to the anchor reference point in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference();
                Vector3 lp = localPosition;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                Vector3 lp = localPosition;
                localPosition = new Vector3(r.x + value.x, r.y + value.y, lp.z);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 cur = offsetMin;
                Vector2 d = new Vector2(value.x - cur.x, value.y - cur.y);
                Vector2 a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                anchoredPosition = new Vector2(a.x + d.x * (1f - m_Pivot.x), a.y + d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 cur = offsetMax;
                Vector2 d = new Vector2(value.x - cur.x, value.y - cur.y);
                Vector2 a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                anchoredPosition = new Vector2(a.x + d.x * m_Pivot.x, a.y + d.y * m_Pivot.y);
            }
        }

        /// <summary>The rectangle in local space (pivot at the origin); a parent that is not a RectTransform counts as the 1280x720 screen.</summary>
        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        Vector2 ParentSize()
        {
            if (parentRef is RectTransform p)
            {
                Rect r = p.rect;
                return new Vector2(r.width, r.height);
            }
            return new Vector2(Camera.ScreenWidth, Camera.ScreenHeight);
        }

        Vector2 AnchorReference()
        {
            if (!(parentRef is RectTransform p))
            {
                return new Vector2(0f, 0f);
            }
            Rect r = p.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }
    }

    /// <summary>Small vector helpers the engine stand-in uses internally (only x/y/z/w of the value types).</summary>
    internal static class VMath
    {
        public static Vector3 Sub(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float Length(Vector3 a) => (float)Math.Sqrt(Dot(a, a));

        public static Vector3 Normalize(Vector3 a)
        {
            float l = Length(a);
            return l < 1e-9f ? new Vector3(0f, 0f, 0f) : new Vector3(a.x / l, a.y / l, a.z / l);
        }

        /// <summary>Rotation whose forward (z) is along f and whose up is as close to u as possible.</summary>
        public static Quaternion LookRotation(Vector3 f, Vector3 u)
        {
            f = Normalize(f);
            Vector3 r = Cross(u, f);
            if (Length(r) < 1e-6f)
            {
                r = Cross(Math.Abs(f.y) < 0.9f ? new Vector3(0f, 1f, 0f) : new Vector3(1f, 0f, 0f), f);
            }
            r = Normalize(r);
            Vector3 up = Cross(f, r);
            float m00 = r.x, m01 = up.x, m02 = f.x;
            float m10 = r.y, m11 = up.y, m12 = f.y;
            float m20 = r.z, m21 = up.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            float x, y, z, w;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                w = 0.25f * s;
                x = (m21 - m12) / s;
                y = (m02 - m20) / s;
                z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                w = (m21 - m12) / s;
                x = 0.25f * s;
                y = (m01 + m10) / s;
                z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                w = (m02 - m20) / s;
                x = (m01 + m10) / s;
                y = 0.25f * s;
                z = (m12 + m21) / s;
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                w = (m10 - m01) / s;
                x = (m02 + m20) / s;
                y = (m12 + m21) / s;
                z = 0.25f * s;
            }
            return new Quaternion(x, y, z, w);
        }
    }
}
