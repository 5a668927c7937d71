// Stand-in for the Unity engine's small types: vectors, time and coroutines, random numbers,
// Animator, AnimationCurve and Physics (a plain ground at y = 0). No rendering, no real physics.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
    }

    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine { }

    public static class Time
    {
        public static float deltaTime = 0.02f;
        public static float time;
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> waiting = new();

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            Resume(owner, routine);
            return new Coroutine();
        }

        // Runs the routine to its next yield and keeps it waiting until the time that yield asks.
        static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) waiting.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
        }

        // HOST: time passes. The clock and the coroutines run frame by frame; work posted to the
        // main thread (the rest of an awaited Task.Delay) runs once that real time is over.
        public static void Step(float seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            for (float passed = 0; passed < seconds; passed += deltaTime)
            {
                time += deltaTime;
                foreach (var entry in waiting.Where(w => time >= w.at - 0.0001f).ToList())
                {
                    waiting.Remove(entry);
                    if (entry.owner) Resume(entry.owner, entry.routine);
                }
            }
            TimeSpan left = end - DateTime.UtcNow;
            if (left > TimeSpan.Zero) Thread.Sleep(left);
            MainThread.Pump();
        }
    }

    // Unity's main-thread synchronization context: an await inside an engine callback resumes on
    // the main thread, in a later frame.
    public sealed class MainThread : SynchronizationContext
    {
        static readonly MainThread context = new MainThread();
        static readonly ConcurrentQueue<(SendOrPostCallback call, object state)> posted = new();

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        // HOST: runs an engine callback (a trigger, an event) on the main thread.
        public static void Run(Action action)
        {
            SynchronizationContext old = Current;
            SetSynchronizationContext(context);
            try { action(); }
            finally { SetSynchronizationContext(old); }
        }

        internal static void Pump()
        {
            while (posted.TryDequeue(out var work)) Run(() => work.call(work.state));
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] List<string> states = new List<string>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public int currentState;

        public static int StringToHash(string name) => name.Aggregate(17, (hash, c) => hash * 31 + c);
        public bool HasState(int layerIndex, int stateID) => states.Any(s => StringToHash(s) == stateID);
        public void Play(int stateNameHash, int layer, float normalizedTime) => currentState = stateNameHash;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class AnimationCurve
    {
        float value;
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve { value = value };
        public float Evaluate(float time) => value;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        // The one solid thing is the ground, the plane y = 0.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (direction.y >= 0 || origin.y < 0 || origin.y / -direction.y > maxDistance) return false;
            hitInfo.point = origin + direction * (origin.y / -direction.y);
            hitInfo.normal = Vector3.up;
            return true;
        }
    }
}
