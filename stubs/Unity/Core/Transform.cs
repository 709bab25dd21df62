// Stand-in for the Unity engine: Transform and RectTransform, the scene tree and its positions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of a GameObject, and its place in the tree (parent, ordered children).</summary>
    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;

        /// <summary>The children in sibling order.</summary>
        internal readonly List<Transform> ChildList = new List<Transform>();

        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        protected internal Transform()
        {
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (!ReferenceEquals(t.parentTransform, null))
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount => ChildList.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= ChildList.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return ChildList[index];
        }

        /// <summary>The descendant at a '/'-separated path of child names, or null.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in t.ChildList)
                {
                    if (child.name == part)
                    {
                        next = child;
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

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>Moves this under <paramref name="p"/> (last sibling); with <paramref name="worldPositionStays"/> the world pose is kept.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            for (var t = p; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    throw new InvalidOperationException("A transform can't be its own ancestor.");
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            parentTransform?.ChildList.Remove(this);
            parentTransform = p;
            p?.ChildList.Add(this);
            if (worldPositionStays)
            {
                var parentScale = ReferenceEquals(p, null) ? Vector3.one : p.lossyScale;
                localScaleValue = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            OnParentChanged();
            PlayerLoop.RefreshHierarchy(this);
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>Adds this as last child of <paramref name="p"/> without any side effect (for clones being built).</summary>
        internal void AttachToParent(Transform p)
        {
            parentTransform = p;
            p.ChildList.Add(this);
        }

        /// <summary>Removes this from its parent's children (for destroyed objects).</summary>
        internal void DetachFromParent()
        {
            parentTransform?.ChildList.Remove(this);
            parentTransform = null;
        }

        /// <summary>Called after the parent changed.</summary>
        internal virtual void OnParentChanged()
        {
        }

        /// <summary>Takes the place, pose and children of <paramref name="old"/> (when a RectTransform replaces a Transform).</summary>
        internal void TakeOver(Transform old)
        {
            parentTransform = old.parentTransform;
            if (!ReferenceEquals(parentTransform, null))
            {
                var index = parentTransform.ChildList.IndexOf(old);
                parentTransform.ChildList[index] = this;
            }
            foreach (var child in old.ChildList)
            {
                child.parentTransform = this;
                ChildList.Add(child);
            }
            old.ChildList.Clear();
            CopyValues(old);
            old.isDestroyed = true;
        }

        /// <summary>Copies the local pose (and a RectTransform's layout values) of <paramref name="source"/>.</summary>
        internal virtual void CopyValues(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
        }

        public int GetSiblingIndex() => ReferenceEquals(parentTransform, null) ? 0 : parentTransform.ChildList.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (ReferenceEquals(parentTransform, null))
            {
                return;
            }
            var list = parentTransform.ChildList;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public virtual Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 lossyScale => ReferenceEquals(parentTransform, null) ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 position
        {
            get => ReferenceEquals(parentTransform, null) ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = ReferenceEquals(parentTransform, null) ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ReferenceEquals(parentTransform, null) ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>A point of this transform's local space in world space.</summary>
        public Vector3 TransformPoint(Vector3 p) => rotation * Vector3.Scale(lossyScale, p) + position;

        /// <summary>A world point in this transform's local space.</summary>
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(rotation) * (p - position);
            var s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        /// <summary>Rotates by Euler angles in degrees around the local axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotationValue = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);

        /// <summary>Rotates by Euler angles in degrees around the local or the world axes.</summary>
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                Rotate(eulers);
                return;
            }
            rotation = Quaternion.Euler(eulers.x, eulers.y, eulers.z) * rotation;
        }

        /// <summary>Rotates by <paramref name="angle"/> degrees around a local axis.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRotationValue = localRotationValue * Quaternion.AngleAxis(angle, axis);
        }

        /// <summary>Rotates around <paramref name="axis"/> through world point <paramref name="point"/>.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
        }

        public void LookAt(Transform target) => LookAt(target.position);

        public IEnumerator GetEnumerator() => ChildList.ToArray().GetEnumerator();
    }

    /// <summary>
    /// A Transform laid out as a rectangle inside its parent's rectangle: anchors (fractions of the parent's size),
    /// pivot, size delta and anchored position. rect is worked out from these and the parent's rect.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchoredPositionValue;
        private float z;

        public Vector2 anchorMin
        {
            get => anchorMinValue;
            set => SetLayout(ref anchorMinValue, value);
        }

        public Vector2 anchorMax
        {
            get => anchorMaxValue;
            set => SetLayout(ref anchorMaxValue, value);
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => SetLayout(ref pivotValue, value);
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => SetLayout(ref sizeDeltaValue, value);
        }

        public Vector2 anchoredPosition
        {
            get => anchoredPositionValue;
            set => anchoredPositionValue = value;
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, z);
            set
            {
                anchoredPositionValue = value;
                z = value.z;
            }
        }

        /// <summary>The lower left corner relative to the parent's lower left corner of the anchors.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                var offset = value - offsetMin;
                sizeDelta = sizeDeltaValue - offset;
                anchoredPositionValue += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        /// <summary>The upper right corner relative to the parent's upper right corner of the anchors.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                var offset = value - offsetMax;
                sizeDelta = sizeDeltaValue + offset;
                anchoredPositionValue += Vector2.Scale(offset, pivotValue);
            }
        }

        /// <summary>The rectangle in local space (its origin at the pivot).</summary>
        public Rect rect
        {
            get
            {
                var size = sizeDeltaValue;
                if (parent is RectTransform p)
                {
                    var parentSize = p.rect.size;
                    size += Vector2.Scale(parentSize, anchorMaxValue - anchorMinValue);
                }
                else
                {
                    var canvas = gameObject.GetComponent<Canvas>();
                    if (canvas != null && canvas.renderMode != RenderMode.WorldSpace && canvas.scaleFactor > 0f)
                    {
                        size = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
                    }
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                var p = AnchorReference() + anchoredPositionValue;
                return new Vector3(p.x, p.y, z);
            }
            set
            {
                anchoredPositionValue = (Vector2)value - AnchorReference();
                z = value.z;
            }
        }

        /// <summary>Where the anchored position is measured from, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p))
            {
                return Vector2.zero;
            }
            var parentRect = p.rect;
            var anchor = anchorMinValue + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
            return parentRect.min + Vector2.Scale(parentRect.size, anchor);
        }

        internal override void CopyValues(Transform source)
        {
            base.CopyValues(source);
            if (source is RectTransform r)
            {
                anchorMinValue = r.anchorMinValue;
                anchorMaxValue = r.anchorMaxValue;
                pivotValue = r.pivotValue;
                sizeDeltaValue = r.sizeDeltaValue;
                anchoredPositionValue = r.anchoredPositionValue;
                z = r.z;
            }
        }

        internal override void OnParentChanged()
        {
            NotifyDimensionsChanged(this);
        }

        private void SetLayout(ref Vector2 field, Vector2 value)
        {
            if (field == value)
            {
                field = value;
                return;
            }
            field = value;
            NotifyDimensionsChanged(this);
        }

        /// <summary>Sends OnRectTransformDimensionsChange to <paramref name="t"/> and to the stretched children whose size follows it.</summary>
        internal static void NotifyDimensionsChanged(RectTransform t)
        {
            PlayerLoop.SendMessage(t.gameObject, "OnRectTransformDimensionsChange");
            foreach (var child in t.ChildList.ToArray())
            {
                if (child is RectTransform r && r.anchorMinValue != r.anchorMaxValue)
                {
                    NotifyDimensionsChanged(r);
                }
            }
        }
    }

    /// <summary>An error raised by the engine.</summary>
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    /// <summary>Raised when a destroyed object is used through a reference that still holds it.</summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }
}
