// Stand-in for Unity's Animator and AnimatorStateInfo (UnityEngine): parameters kept; states change through the AnimatorController stand-in or Play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    // Stand-in for the animator controller asset (not Unity's API): a default state and rules
    // "when this parameter gets this value, go to that state", handed by the host to Animator.controller.
    public class AnimatorController
    {
        public string DefaultState;
        public float TransitionTime;
        public readonly List<Rule> Rules = new List<Rule>();

        public struct Rule
        {
            public string Parameter;
            public object Value;
            public string ToState;
        }

        public AnimatorController(string defaultState, float transitionTime = 0f)
        {
            DefaultState = defaultState;
            TransitionTime = transitionTime;
        }

        public AnimatorController When(string parameter, object value, string toState)
        {
            Rules.Add(new Rule { Parameter = parameter, Value = value, ToState = toState });
            return this;
        }
    }

    public sealed class Animator : Behaviour
    {
        AnimatorController _controller;
        Dictionary<string, object> _params = new Dictionary<string, object>();
        int _paramsOwner;
        string _current;
        string _next;
        float _nextUntil;
        int _nextFrame = -1;

        /// <summary>
        /// The applyRootMotion and speed fields have no effect here; unlike Unity, speed does not
        /// scale transition time or playback.
        /// </summary>
        public bool applyRootMotion;
        public float speed = 1f;

        public AnimatorController controller
        {
            get { return _controller; }
            set
            {
                _controller = value;
                _current = value != null ? value.DefaultState : null;
                _next = null;
            }
        }

        /// <summary>
        /// The hash is computed here over the characters of the name and need not match the values
        /// Unity's StringToHash gives, so hash constants taken from a Unity build may not compare
        /// equal.
        /// </summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        /// <summary>
        /// Layer names are made up here and not read from the controller as in Unity: 0 gives "Base
        /// Layer", 2 gives "Layer 2".
        /// </summary>
        public string GetLayerName(int layerIndex)
        {
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return Info(layerIndex == 0 ? _current : null);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return Info(layerIndex == 0 ? _next : null);
        }

        /// <summary>
        /// The state changes at once with no transition, whereas Unity applies Play on the
        /// animator's next update.
        /// </summary>
        public void Play(string stateName)
        {
            Go(stateName, 0f);
        }

        public void SetBool(string name, bool value) { Set(name, value); }
        public bool GetBool(string name) { return Get(name) is bool b && b; }
        public void SetFloat(string name, float value) { Set(name, value); }
        public float GetFloat(string name) { return Get(name) is float f ? f : 0f; }
        public void SetInteger(string name, int value) { Set(name, value); }
        public int GetInteger(string name) { return Get(name) is int i ? i : 0; }

        Dictionary<string, object> Params
        {
            get
            {
                // Instantiate shares dictionaries between copies: the first copy that touches it takes its own.
                if (_paramsOwner != GetInstanceID())
                {
                    _params = new Dictionary<string, object>(_params);
                    _paramsOwner = GetInstanceID();
                }
                return _params;
            }
        }

        object Get(string name)
        {
            object v;
            return Params.TryGetValue(name, out v) ? v : null;
        }

        void Set(string name, object value)
        {
            Params[name] = value;
            if (_controller == null)
                return;
            foreach (var rule in _controller.Rules)
                if (rule.Parameter == name && Same(rule.Value, value))
                    Go(rule.ToState, _controller.TransitionTime);
        }

        static bool Same(object a, object b)
        {
            if (a is bool || b is bool || a is string || b is string || a == null || b == null)
                return Equals(a, b);
            return Convert.ToDouble(a) == Convert.ToDouble(b);
        }

        // The next state is reported during the transition (TransitionTime seconds), or, without one,
        // during the frame the state changed; the current state changes when the transition ends.
        void Go(string state, float transition)
        {
            Advance();
            if (state == (_next ?? _current))
                return;
            _next = state;
            _nextFrame = Time.frameCount;
            _nextUntil = Time.time + transition;
            if (transition <= 0f)
                _current = state;
        }

        void Advance()
        {
            if (_next == null)
                return;
            if (Time.time >= _nextUntil)
                _current = _next;
            if (Time.time >= _nextUntil && Time.frameCount != _nextFrame)
                _next = null;
        }

        AnimatorStateInfo Info(string state)
        {
            if (string.IsNullOrEmpty(state))
                return new AnimatorStateInfo();
            return new AnimatorStateInfo { nameHash = StringToHash(state.Contains(".") ? state : "Base Layer." + state) };
        }
    }
}
