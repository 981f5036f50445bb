// Stand-in for UnityEngine: Transform, the hierarchy and local/world placement with real math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    /// <summary>
    /// Unlike Unity's Transform, there is no Translate, TransformDirection, GetSiblingIndex,
    /// worldToLocalMatrix or SetPositionAndRotation.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentValue;
        internal List<Transform> children = new List<Transform>();

        protected Transform()
        {
        }

        public bool hasChanged { get; set; }

        public Vector3 localPosition
        {
            get => localPositionValue;
            set
            {
                localPositionValue = value;
                hasChanged = true;
            }
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set
            {
                localRotationValue = value;
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set
            {
                localScaleValue = value;
                hasChanged = true;
            }
        }

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotationValue.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Matrix4x4 localToWorldMatrix =>
            parentValue == null ? Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue) : parentValue.localToWorldMatrix * Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentValue) return;
            for (Transform p = parent; p != null; p = p.parentValue)
            {
                if (p == this) return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                gameObject.SetScene(parent.gameObject.sceneHandle);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (wasActive != gameObject.activeInHierarchy) gameObject.RefreshLife();
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localRotationValue * Vector3.Scale(localScaleValue, point) + localPositionValue;
            return parentValue == null ? p : parentValue.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
            return new Vector3(Divide(p.x, localScaleValue.x), Divide(p.y, localScaleValue.y), Divide(p.z, localScaleValue.z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        // Finds a child by name, or by a path of names separated by '/'; inactive children included.
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException, where Unity throws a
        /// UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, whereas Unity reorders root objects within
            // their scene.
            if (parentValue == null) return;
            List<Transform> siblings = parentValue.children;
            siblings.Remove(this);
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        // A component derived from Transform (RectTransform) takes the place of this one.
        internal void MoveTo(Transform replacement)
        {
            replacement.localPositionValue = localPositionValue;
            replacement.localRotationValue = localRotationValue;
            replacement.localScaleValue = localScaleValue;
            replacement.parentValue = parentValue;
            replacement.children = children;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(this)] = replacement;
            foreach (Transform child in children) child.parentValue = replacement;
            children = new List<Transform>();
            parentValue = null;
            destroyed = true;
        }

        internal void Detach()
        {
            parentValue?.children.Remove(this);
            parentValue = null;
        }
    }
}
