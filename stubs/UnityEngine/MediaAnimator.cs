// Stand-in for the game engine (UnityEngine): Animator keeping layer states and parameters, no animation. Not the engine.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate }
    public class Avatar : Object { }
    public class AnimationClip : Object { public float length; }
    public struct AnimatorClipInfo { public AnimationClip clip; public float weight; }

    public struct AnimatorStateInfo
    {
        internal string layer, state;
        public float normalizedTime;
        public int shortNameHash => (int)ImageConversion.Crc(Encoding.UTF8.GetBytes(state));
        public bool IsName(string name) => name == state || name == layer + "." + state;
    }

    public class Animator : Behaviour
    {
        // Layer names of the model's controller; the bundle loader sets them.
        public string[] layerNames = { "Base Layer" };
        public Avatar avatar;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode;
        string[] states;
        Dictionary<string, float> values;
        string[] States => states != null && states.Length == layerNames.Length ? states : states = Array.ConvertAll(layerNames, _ => "BufferEmpty");
        Dictionary<string, float> Values => values ?? (values = new Dictionary<string, float>());

        public int layerCount => layerNames.Length;
        public string GetLayerName(int layerIndex) => layerNames[layerIndex];
        public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);
        /// <summary>
        /// Always 1 in this stub; Unity returns the weight set for that layer.
        /// </summary>
        public float GetLayerWeight(int layerIndex) => 1f;

        /// <summary>
        /// Start time, crossfade duration and offset are ignored here, and the state switches at
        /// once, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Enter(stateName, layer);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Enter(stateName, layer);
        void Enter(string stateName, int layer)
        {
            int dot = stateName.IndexOf('.');
            if (layer < 0 && dot > 0 && GetLayerIndex(stateName.Substring(0, dot)) is int i && i >= 0) { layer = i; stateName = stateName.Substring(dot + 1); }
            States[Math.Max(layer, 0)] = stateName;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { layer = layerNames[layerIndex], state = States[layerIndex] };
        /// <summary>
        /// Always empty in this stub; Unity returns the clips playing on that layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        public void SetFloat(string name, float value) => Values[name] = value;
        public float GetFloat(string name) => Values.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => Values[name] = value ? 1f : 0f;
        public bool GetBool(string name) => GetFloat(name) != 0f;
    }
}
