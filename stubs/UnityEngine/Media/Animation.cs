// Stands in for UnityEngine.Animator, AnimatorStateInfo and AnimationClip: parameters are kept, no clip plays, so every state reads as finished.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime => 1f;
        public float length => 0f;
        public bool IsName(string name) => name == state;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> parameters = new Dictionary<int, float>();
        string state;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public Vector3 deltaPosition => Vector3.zero;

        /// <summary>
        /// Unity's hash of a name is fixed; string.GetHashCode can change between processes on .NET
        /// Core, so these ids last one run only.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetInteger(int id, int value) => SetFloat(id, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public int GetInteger(string name) => (int)GetFloat(StringToHash(name));
        /// <summary>
        /// Nothing consumes the trigger here, unlike Unity's transitions; it stays 1.
        /// </summary>
        public void SetTrigger(int id) => SetFloat(id, 1f);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void Rebind() => parameters.Clear();

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateName;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };
    }
}
