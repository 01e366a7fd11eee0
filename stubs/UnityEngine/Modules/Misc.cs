// Stand-in for the Unity engine: wind zones, cloth, 2D bodies, navigation, playables and analytics (held values; nothing simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            float m = mass > 0f ? mass : 1f;
            velocity = velocity + (mode == ForceMode2D.Impulse ? force / m : force * (Time.fixedDeltaTime / m));
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>A navigation agent that keeps what it is told; with no navigation mesh here it never moves.</summary>
    public class NavMeshAgent : Behaviour
    {
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
    }

    /// <summary>Events are accepted and go nowhere.</summary>
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
    }
}
