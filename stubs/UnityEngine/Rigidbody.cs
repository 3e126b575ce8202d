// Stands in for the Unity engine's 3D Rigidbody, plainly: it keeps a velocity, forces change it,
// each fixed step moves its object by it (no gravity, no collisions), and it falls asleep after
// resting slowly for a while, as the engine's bodies do. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5,
    }

    public sealed class Rigidbody : Component
    {
        // A body sleeps once its mass-normalised kinetic energy stays below sleepThreshold this long.
        const float WakeTime = 0.4f;

        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();

        internal float m_Mass = 1f;
        internal float m_SleepThreshold = 0.005f;

        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] Vector3 m_Accel;
        [NonSerialized] bool m_HasMovePosition;
        [NonSerialized] Vector3 m_MovePosition;
        [NonSerialized] bool m_Sleeping;
        [NonSerialized] float m_WakeCounter = WakeTime;
        [NonSerialized] bool m_Registered;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; if (value.sqrMagnitude > 0f) WakeUp(); }
        }

        public Vector3 position
        {
            get { return transform.position; }
            // This stub writes the transform at once. In Unity, a position set this way reaches
            // the transform only after the next physics step.
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Accel += force / m_Mass; break;
                case ForceMode.Acceleration: m_Accel += force; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
            if (force.sqrMagnitude > 0f) WakeUp();
        }

        public void AddRelativeForce(Vector3 force) => AddForce(transform.rotation * force, ForceMode.Force);

        /// <summary>Places the body there on the next fixed step.</summary>
        public void MovePosition(Vector3 position)
        {
            m_HasMovePosition = true;
            m_MovePosition = position;
            WakeUp();
        }

        public bool IsSleeping() => m_Sleeping;

        public void Sleep()
        {
            m_Sleeping = true;
            m_WakeCounter = 0f;
            m_Velocity = Vector3.zero;
            m_Accel = Vector3.zero;
        }

        public void WakeUp()
        {
            m_Sleeping = false;
            if (m_WakeCounter < WakeTime) m_WakeCounter = WakeTime;
        }

        void Integrate(float dt)
        {
            if (m_HasMovePosition)
            {
                m_HasMovePosition = false;
                transform.position = m_MovePosition;
            }
            if (m_Sleeping)
            {
                m_Accel = Vector3.zero;
                return;
            }
            // No gravity is added and nothing collides, unlike Unity, where a body with useGravity
            // set falls each step and colliders stop it.
            m_Velocity += m_Accel * dt;
            m_Accel = Vector3.zero;
            if (m_Velocity.sqrMagnitude > 0f) transform.position += m_Velocity * dt;
            if (0.5f * m_Velocity.sqrMagnitude < m_SleepThreshold)
            {
                m_WakeCounter -= dt;
                if (m_WakeCounter <= 0f) Sleep();
            }
            else
            {
                m_WakeCounter = WakeTime;
            }
        }

        internal static void StepAll(float dt)
        {
            foreach (var b in s_Bodies.ToArray())
            {
                if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy) continue;
                b.Integrate(dt);
            }
        }

        internal static void ResetAll()
        {
            foreach (var b in s_Bodies) b.m_Registered = false;
            s_Bodies.Clear();
        }

        internal override void OnRegistered()
        {
            PhysicsWorld2D.Ensure();
            if (m_Registered) return;
            m_Registered = true;
            s_Bodies.Add(this);
        }

        internal override void OnDestroyedByEngine()
        {
            m_Registered = false;
            s_Bodies.Remove(this);
        }
    }
}
