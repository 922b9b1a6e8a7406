// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimatorStateInfo: parameters kept, the host's controller maps parameter values to states whose clock runs with the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One transition: when the parameter holds the value (a bool or a set trigger is 1), the animator enters the state.</summary>
    [Serializable]
    public class AnimatorRule
    {
        public string parameter;
        public float value;
        public string state;
        public float length;
    }

    /// <summary>The host's controller: a starting state and rules checked in order (the first that holds and leads elsewhere is taken).</summary>
    public class RuntimeAnimatorController : Object
    {
        public string defaultState = "Idle";
        public float defaultLength = 1f;
        public List<AnimatorRule> rules = new();

        public RuntimeAnimatorController When(string parameter, float value, string state, float length)
        {
            rules.Add(new AnimatorRule { parameter = parameter, value = value, state = state, length = length });
            return this;
        }

        internal float LengthOf(string state)
        {
            if (state == defaultState) return defaultLength;
            foreach (var r in rules) if (r.state == state) return r.length;
            return defaultLength;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name, float normalizedTime, float length, float speed)
        {
            _name = name;
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.speed = speed;
        }

        public float normalizedTime { get; }
        public float length { get; }
        public float speed { get; }
        public int shortNameHash => _name == null ? 0 : Animator.StringToHash(_name);
        public int fullPathHash => _name == null ? 0 : Animator.StringToHash("Base Layer." + _name);
        public bool IsName(string name) => _name != null && (name == _name || name == "Base Layer." + _name);
    }

    public class Animator : Behaviour
    {
        private enum Kind { Float, Int, Bool, Trigger }

        /// <summary>
        /// Any parameter name is stored here, whether or not the controller declares it, and a set
        /// with another type replaces its kind. Unity instead warns that a parameter that does not
        /// exist in the controller is missing.
        /// </summary>
        private readonly Dictionary<int, (Kind kind, float value)> _parameters = new();
        private RuntimeAnimatorController _controller;
        private string _state;
        private float _stateLength;
        private float _stateTime;

        public float speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set
            {
                _controller = value;
                _state = null;
                _stateTime = 0f;
            }
        }

        /// <summary>CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => _parameters[id] = (Kind.Float, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => _parameters[id] = (Kind.Int, value);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => _parameters[id] = (Kind.Bool, value ? 1f : 0f);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => _parameters[id] = (Kind.Trigger, 1f);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _parameters[id] = (Kind.Trigger, 0f);

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Value(id);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => (int)Value(id);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Value(id) != 0f;

        private float Value(int id) => _parameters.TryGetValue(id, out var p) ? p.value : 0f;

        /// <summary>Enters the state at once (normalizedTime from 0 unless given).</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (_controller == null) return;
            // The state changes at once and any name is accepted. In Unity, Play takes effect at
            // the animator's next update, and an unknown state name only logs a warning.
            Enter(stateName);
            if (!float.IsInfinity(normalizedTime)) _stateTime = normalizedTime * _stateLength;
        }

        /// <summary>The current state; a default (named nothing) without a controller.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored because every state belongs to one base layer, unlike Unity,
            // where each layer has its own current state.
            if (_controller == null) return default;
            if (_state == null) Enter(_controller.defaultState);
            float normalized = _stateLength > 0f ? _stateTime / _stateLength : 1f;
            return new AnimatorStateInfo(_state, normalized, _stateLength, speed);
        }

        /// <summary>Takes the transitions the parameters call for, then advances the state's clock.</summary>
        public void Update(float deltaTime)
        {
            if (_controller == null) return;
            if (_state == null) Enter(_controller.defaultState);
            foreach (var rule in _controller.rules)
            {
                if (rule.state == _state) continue;
                int id = StringToHash(rule.parameter);
                if (!_parameters.TryGetValue(id, out var p) || p.value != rule.value) continue;
                if (p.kind == Kind.Trigger) _parameters[id] = (Kind.Trigger, 0f);
                Enter(rule.state, rule.length);
                break;
            }
            _stateTime += deltaTime * speed;
        }

        protected internal override void EngineUpdate() => Update(Time.deltaTime);

        private void Enter(string state, float? length = null)
        {
            _state = state;
            _stateLength = length ?? _controller.LengthOf(state);
            _stateTime = 0f;
        }
    }
}
