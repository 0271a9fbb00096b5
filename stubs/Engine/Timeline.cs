// Stand-in for Timeline's director (UnityEngine.Playables: PlayableDirector runs its time up to its duration) and
// Cinemachine (Unity.Cinemachine: the camera components the game reads; an impulse source keeps the impulses it
// generates, since the shake itself is rendering).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        /// <summary>The timeline's length in seconds.</summary>
        public double duration = 1.0;
        public double time { get; set; }
        private bool _playing;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            time = 0;
            _playing = true;
        }

        /// <summary>Applies the current time, kept within the timeline.</summary>
        public void Evaluate() => time = Math.Clamp(time, 0, duration);

        public void Stop()
        {
            if (!_playing) return;
            _playing = false;
            time = 0;
            stopped?.Invoke(this);
        }

        private void Update()
        {
            if (!_playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : Behaviour { }

    public abstract class CinemachineComponentBase : Behaviour { }

    public class CinemachineFollow : CinemachineComponentBase
    {
        public Vector3 FollowOffset = new Vector3(0, 0, -10);
    }

    public class CinemachineImpulseSource : Behaviour
    {
        public Vector3 DefaultVelocity = Vector3.down;
        private readonly List<Vector3> _impulses = new List<Vector3>();

        /// <summary>The impulse velocities generated so far.</summary>
        public IReadOnlyList<Vector3> Impulses => _impulses;

        public void GenerateImpulse(float force = 1f) => GenerateImpulseWithForce(force);
        public void GenerateImpulseWithForce(float force) => _impulses.Add(DefaultVelocity * force);
    }
}
