// Stand-in for the Unity engine: wind zones, cloth, 2D bodies, navigation, playables, analytics, handheld and microphone (held values; nothing simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WindZoneMode
    {
        Directional = 0,
        Spherical = 1,
    }

    public class WindZone : Component
    {
        public WindZoneMode mode { get; set; }
        public float radius { get; set; } = 20f;
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float windPulseMagnitude { get; set; } = 0.5f;
        public float windPulseFrequency { get; set; } = 0.01f;
    }

    public class Cloth : Component
    {
        public bool enabled { get; set; } = true;
        public float stretchingStiffness { get; set; } = 1f;
        public float bendingStiffness { get; set; }
        public float damping { get; set; }
        public bool useGravity { get; set; } = true;
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
        public float worldVelocityScale { get; set; } = 0.5f;
        public float worldAccelerationScale { get; set; } = 1f;
        public CapsuleCollider[] capsuleColliders { get; set; } = new CapsuleCollider[0];
        public Vector3[] vertices { get { return new Vector3[0]; } }
        public Vector3[] normals { get { return new Vector3[0]; } }
        public void ClearTransformMotion() { }
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get { return bodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public bool freezeRotation { get; set; }
        public Vector2 position { get { Vector3 p = transform.position; return new Vector2(p.x, p.y); } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get; set; }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            float m = mass > 0f ? mass : 1f;
            velocity = velocity + (mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m));
        }
        public void AddTorque(float torque) { }
        public void AddTorque(float torque, ForceMode2D mode) { }
        public void MovePosition(Vector2 position) { this.position = position; }
        public void MoveRotation(float angle) { rotation = angle; }
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }

    public static class Microphone
    {
        public static string[] devices { get { return new string[0]; } }
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) { return null; }
        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) { return false; }
        public static int GetPosition(string deviceName) { return 0; }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2,
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get { return new Vector3[0]; } }
        public int GetCornersNonAlloc(Vector3[] results) { return 0; }
        public NavMeshPathStatus status { get { return NavMeshPathStatus.PathInvalid; } }
        public void ClearCorners() { }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    /// <summary>There is no baked navigation mesh here: queries find nothing.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            return false;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { return false; }
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = default(NavMeshHit);
            return false;
        }
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = default(NavMeshHit);
            return false;
        }
        public static int GetAreaFromName(string areaName) { return areaName == "Walkable" ? 0 : areaName == "Not Walkable" ? 1 : areaName == "Jump" ? 2 : -1; }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 m_Destination;
        private bool m_HasDestination;

        public Vector3 destination { get { return m_Destination; } set { SetDestination(value); } }
        public bool SetDestination(Vector3 target) { m_Destination = target; m_HasDestination = true; return true; }
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = -1;
        public int avoidancePriority { get; set; } = 50;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get { return Vector3.zero; } }
        public Vector3 nextPosition { get { return transform.position; } set { } }
        public Vector3 steeringTarget { get { return m_Destination; } }
        public bool isOnNavMesh { get { return false; } }
        public bool hasPath { get { return false; } }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return m_HasDestination ? NavMeshPathStatus.PathInvalid : NavMeshPathStatus.PathComplete; } }
        public float remainingDistance { get { return m_HasDestination ? Vector3.Distance(transform.position, m_Destination) : 0f; } }
        public NavMeshPath path { get; set; } = new NavMeshPath();
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
        public void ResetPath() { m_HasDestination = false; }
        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return false; }
        public bool SetPath(NavMeshPath path) { return false; }
        public void Move(Vector3 offset) { transform.position = transform.position + offset; }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 1f;
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return 0.0; } }
    }

    /// <summary>A timeline player that keeps its state; nothing plays.</summary>
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public DirectorWrapMode extrapolationMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0.0; } }

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public void Play() { state = PlayState.Playing; if (played != null) played(this); }
        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Pause() { state = PlayState.Paused; if (paused != null) paused(this); }
        public void Resume() { state = PlayState.Playing; }
        public void Stop() { state = PlayState.Paused; time = initialTime; if (stopped != null) stopped(this); }
        public void Evaluate() { }
        public void RebuildGraph() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7,
    }

    /// <summary>Events are accepted and go nowhere.</summary>
    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        public static bool limitUserTracking { get; set; }
        public static bool deviceStatsEnabled { get; set; }
        public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
        public static AnalyticsResult FlushEvents() { return AnalyticsResult.Ok; }
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.Ok; }
    }
}
