// Stand-in of the Unity engine (not the engine itself): the transform hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World, Self
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;

        internal readonly List<Transform> Children = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent || value == this)
                {
                    return;
                }

                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                _parent?.Children.Remove(this);
                _parent = value;
                _parent?.Children.Add(this);
                // Only world position and rotation are restored; localScale is kept, so world
                // scale can change, unlike Unity, which also keeps world scale when the parent is
                // set.
                position = worldPosition;
                rotation = worldRotation;
                if (gameObject.activeInHierarchy)
                {
                    Host.AwakeTree(gameObject);
                }
            }
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // World = parent's position + parent's rotation * (parent's lossy scale ⊙ local).
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        // Componentwise product of the local scales up the hierarchy.
        internal Vector3 LossyScale => _parent == null ? localScale : Vector3.Scale(_parent.LossyScale, localScale);

        // (host)
        public int childCount => Children.Count;

        // (host)
        public Transform GetChild(int index) => Children[index];

        // The direct children, so that `foreach (Transform child in transform)` works.
        public IEnumerator GetEnumerator() => new List<Transform>(Children).GetEnumerator();

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.Children.Find(c => c.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Vector3 move = new Vector3(x, y, z);
            position += relativeTo == Space.World ? move : rotation * move;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (position - this.position);
            Vector3 scale = LossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        internal Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(LossyScale, local);
    }
}
