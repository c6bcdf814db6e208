// Stand-in for the Unity engine, which can't be had here: positions in a tree of parents and children.
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component {
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        // Setting the parent keeps the world position and rotation.
        public Transform parent {
            get => parentTransform;
            set => SetParent(value, true);
        }

        /// <summary>
        /// With worldPositionStays true this stub restores world position and rotation but leaves
        /// localScale as it was, unlike Unity, which also changes localScale to keep the world
        /// scale.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays) {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            if (worldPositionStays) {
                position = p;
                rotation = r;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void LookAt(Vector3 target) {
            LookAt(target, Vector3.up);
        }

        public void LookAt(Vector3 target, Vector3 worldUp) {
            rotation = Quaternion.LookRotation(target - position, worldUp);
        }
    }
}
