// Stand-in for the engine (UnityEngine): the host loop (Engine, stand-in only), Time, Debug
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Stand-in only: steps the scene at a fixed 0.02 s (see the contract).
    public static partial class Engine
    {
        public const float FixedStep = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();

        // Exceptions thrown by engine messages; Unity logs them and goes on, so does the stand-in.
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e);
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            else if (c is Collider col) colliders.Add(col);
            else if (c is Rigidbody rb) rigidbodies.Add(rb);
        }

        internal static void QueueDestroy(Object obj, float time) => destroyQueue.Add((obj, time));

        public static void Step()
        {
            Time.deltaTime = FixedStep;
            RunStarts();
            ForEach("FixedUpdate");
            Physics.Simulate(FixedStep);
            RunStarts();
            ForEach("Update");
            ForEach("LateUpdate");
            Time.frameCount++;
            Time.time += FixedStep;
            Time.fixedTime = Time.time;
            FlushDestroyQueue();
        }

        public static void Advance(float seconds)
        {
            int steps = (int)Math.Round(seconds / FixedStep);
            for (int i = 0; i < steps; i++) Step();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go && !go.inPrefab && go.transform.parent == null) Object.DestroyImmediate(go);
            destroyQueue.Clear();
            Exceptions.Clear();
            Compact();
            Physics.ResetState();
            Time.time = Time.fixedTime = 0f;
            Time.frameCount = 0;
            Random.InitState(0);
            Networking.NetworkServer.active = true;
        }

        public static void FlushDestroyQueue()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].time > Time.time + 1e-4f) continue;
                Object o = destroyQueue[i].obj;
                destroyQueue.RemoveAt(i--);
                Object.DestroyImmediate(o);
            }
            Compact();
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
            colliders.RemoveAll(o => o.destroyed);
            rigidbodies.RemoveAll(o => o.destroyed);
        }

        static bool Ticks(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabledField && b.gameObjectField.isLive;

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.started || !Ticks(b)) continue;
                b.started = true;
                b.Send("Start");
            }
        }

        static void ForEach(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && Ticks(b)) b.Send(message);
        }
    }

    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        /// <summary>
        /// Engine.Step sets this to the fixed step every frame, so Update sees the same value as
        /// FixedUpdate; in Unity, deltaTime in Update is the measured time of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = Engine.FixedStep;
        /// <summary>
        /// An assigned value is ignored here and the step stays at 0.02 s, whereas in Unity setting
        /// fixedDeltaTime changes how often FixedUpdate and physics run.
        /// </summary>
        public static float fixedDeltaTime { get => Engine.FixedStep; set { } }
        public static int frameCount { get; internal set; }
    }

    public static partial class Debug
    {
        /// <summary>
        /// These write a level prefix and the message to standard output, while Unity sends them to
        /// its Console and log file with a stack trace.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine("[Info] " + message);
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.Out.WriteLine("[Error] " + message);
    }
}
