// Stand-in for UnityEngine's animator, particle systems and audio: plain, with states, clips and lengths given by the host.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// The name argument is dropped, so this stub's state info has no IsName or name hashes,
        /// unlike Unity's AnimatorStateInfo.
        /// </summary>
        internal AnimatorStateInfo(string name, float length, float normalizedTime)
        {
            this.length = length;
            this.normalizedTime = normalizedTime;
        }

        public float length { get; }
        public float normalizedTime { get; }
    }

    // One state of an animator, set up by the host; shared between clones and never changed after set-up.
    public sealed class AnimatorState
    {
        internal readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();

        internal AnimatorState(string name, float length, string next, StateMachineBehaviour[] behaviours)
        {
            this.name = name;
            this.length = length;
            this.next = next;
            this.behaviours = behaviours ?? new StateMachineBehaviour[0];
        }

        public string name { get; }
        public float length { get; }
        public string next { get; }
        public StateMachineBehaviour[] behaviours { get; }

        // At `time` seconds into the state, the animator's object gets SendMessage(method).
        public AnimatorState AddEvent(float time, string method)
        {
            events.Add(new KeyValuePair<float, string>(time, method));
            return this;
        }
    }

    // The host's definitions of one animator (and its clones): states in order (the first is the default) and transitions.
    internal sealed class AnimatorGraph
    {
        internal readonly List<AnimatorState> states = new List<AnimatorState>();
        internal readonly Dictionary<(string, bool), string> transitions = new Dictionary<(string, bool), string>();

        internal AnimatorState Find(string name)
        {
            return name == null ? null : states.Find(s => s.name == name);
        }
    }

    public class Animator : Behaviour
    {
        private const float Slack = 1e-4f;
        private AnimatorGraph graph;
        [NonSerialized] private AnimatorState current;
        [NonSerialized] private float time;
        [NonSerialized] private Dictionary<string, bool> bools;

        // Host set-up: the first state added is the default, entered when the animator first steps.
        public AnimatorState AddState(string name, float length, string next = null, params StateMachineBehaviour[] behaviours)
        {
            graph ??= new AnimatorGraph();
            var state = new AnimatorState(name, length, next, behaviours);
            graph.states.Add(state);
            return state;
        }

        // Host set-up: SetTrigger(parameter) enters `state` for value true; SetBool(parameter, value) for that value.
        public void AddTransition(string parameter, bool value, string state)
        {
            graph ??= new AnimatorGraph();
            graph.transitions[(parameter, value)] = state;
        }

        public void Play(string stateName)
        {
            Play(stateName, 0);
        }

        public void Play(string stateName, int layer)
        {
            var state = graph?.Find(stateName);
            if (state != null)
            {
                Enter(state);
            }
        }

        /// <summary>
        /// The mapped state is entered at once and no trigger value is kept, unlike Unity, where a
        /// trigger stays set until a transition consumes it during a later animator update.
        /// </summary>
        public void SetTrigger(string name)
        {
            Transit(name, true);
        }

        // Enters the state mapped for (name, value) when the value changes (bools start false).
        public void SetBool(string name, bool value)
        {
            bools ??= new Dictionary<string, bool>();
            bools.TryGetValue(name, out bool old);
            bools[name] = value;
            if (old != value)
            {
                Transit(name, value);
            }
        }

        private void Transit(string parameter, bool value)
        {
            if (graph != null && graph.transitions.TryGetValue((parameter, value), out string stateName))
            {
                Play(stateName);
            }
        }

        private AnimatorStateInfo Info(AnimatorState state, float at)
        {
            return new AnimatorStateInfo(state.name, state.length, state.length > 0 ? at / state.length : 1f);
        }

        // Playing the current state restarts it without exit; otherwise the old state's behaviours exit, the new one's enter.
        private void Enter(AnimatorState state)
        {
            var old = current;
            float oldTime = time;
            time = 0f;
            if (old == state)
            {
                return;
            }
            current = state;
            if (old != null)
            {
                foreach (var behaviour in old.behaviours)
                {
                    Call(() => behaviour.OnStateExit(this, Info(old, oldTime), 0));
                }
            }
            if (current != state)
            {
                return;
            }
            // OnStateEnter runs right inside Play or Step, whereas Unity calls state machine
            // behaviours from the animator's own update.
            foreach (var behaviour in state.behaviours)
            {
                Call(() => behaviour.OnStateEnter(this, Info(state, 0f), 0));
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Step(float dt)
        {
            if (current == null)
            {
                if (graph == null || graph.states.Count == 0)
                {
                    return;
                }
                Enter(graph.states[0]);
            }
            var state = current;
            float from = time;
            time += dt;
            var next = time + Slack >= state.length ? graph.Find(state.next) : null;
            for (int i = 0; i < state.events.Count && time > from; i++)
            {
                // Event times are taken a little early so float sums of frame times do not miss them by a frame.
                float at = state.events[i].Key - Slack;
                if ((at >= from || from == 0f) && (at < time || next != null))
                {
                    gameObject.SendMessage(state.events[i].Value);
                }
            }
            if (next != null && current == state)
            {
                Enter(next);
            }
        }

        internal static void StepAll()
        {
            float dt = Time.deltaTime;
            foreach (var animator in Engine.Active<Animator>())
            {
                if (animator && animator.enabled && animator.gameObject.activeInHierarchy)
                {
                    animator.Step(dt);
                }
            }
        }
    }

    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        [NonSerialized] private bool playing;

        /// <summary>
        /// Stays true until Stop, unlike Unity, where a non-looping system stops playing by itself
        /// once its duration ends.
        /// </summary>
        public bool isPlaying => playing;
        public EmissionModule emission => new EmissionModule(this);

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }
    }

    public class AudioClip : Object
    {
        private int samples, frequency;

        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>
        /// channels and stream are ignored and no sample data is held, unlike Unity's
        /// AudioClip.Create, which allocates the samples.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [NonSerialized] private bool playing;
        [NonSerialized] private float endTime;

        public bool isPlaying => playing && (loop || Time.unscaledTime < endTime);

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine("sound: " + clip.name + " (volume " + volume.ToString(CultureInfo.InvariantCulture) + ")");
            playing = true;
            endTime = Time.unscaledTime + clip.length;
        }
    }
}
