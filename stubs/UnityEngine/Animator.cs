// Stand-in of the Unity engine (not the engine itself): an animator that keeps its parameters and current state.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        internal AnimationClip(string name)
        {
            this.name = name;
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private string _state = "";

        public void SetBool(string name, bool value) => _bools[name] = value;

        public void SetFloat(string name, float value) => _floats[name] = value;

        // (host)
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool value) && value;

        // (host)
        public float GetFloat(string name) => _floats.TryGetValue(name, out float value) ? value : 0f;

        public void Play(string stateName) => _state = stateName;

        public void Play(string stateName, int layer, float normalizedTime) => _state = stateName;

        // One clip, named as the current state ("" before any Play).
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new[] { new AnimatorClipInfo { clip = new AnimationClip(_state) } };
        }
    }
}
