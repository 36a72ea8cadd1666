// Stand-in for the Unity engine: physics queries, time, the application and a frame driver in
// place of Unity's player loop.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; } = new Vector3(0, -9.81f, 0);
        public static bool autoSyncTransforms { get; set; }

        /// <summary>
        /// Transforms are always in sync here.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        /// <summary>
        /// The nearest box on an active GameObject of a layer in the mask; a ray that starts
        /// inside a box does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            var dir = direction.normalized;
            foreach (var box in GameObject.All<BoxCollider>())
            {
                if (box.gameObject.activeSelf && (layerMask & (1 << box.gameObject.layer)) != 0)
                {
                    var center = box.transform.position + box.center;
                    float near = float.NegativeInfinity, far = float.PositiveInfinity;
                    var axis = 0;
                    for (int a = 0; a < 3; ++a)
                    {
                        float min = center[a] - box.size[a] / 2, max = center[a] + box.size[a] / 2;
                        // A parallel axis yields infinities, or NaN on a face, which never hits.
                        float t1 = (min - origin[a]) / dir[a], t2 = (max - origin[a]) / dir[a];
                        if (t1 > t2)
                        {
                            (t1, t2) = (t2, t1);
                        }
                        if (t1 > near)
                        {
                            near = t1;
                            axis = a;
                        }
                        far = Math.Min(far, t2);
                    }
                    if (near > 0 && near <= far && near <= hitInfo.distance)
                    {
                        var normal = Vector3.zero;
                        normal[axis] = dir[axis] > 0 ? -1 : 1;
                        hitInfo = new RaycastHit { point = origin + dir * near, normal = normal, distance = near, collider = box };
                    }
                }
            }
            return hitInfo.collider != null;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; } = 0.02f;
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
    }

    public static class Application
    {
        public static bool isPlaying => true;

        public static void Quit()
        {
            foreach (var behaviour in GameObject.All<Behaviour>())
            {
                behaviour.Send("OnApplicationQuit");
            }
            foreach (var gameObject in GameObject.s_all.ToArray())
            {
                gameObject.DestroyNow();
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }

    /// <summary>
    /// Plays frames as Unity's player loop does: the fixed steps that have fallen due, each
    /// FixedUpdate then gravity and motion of every Rigidbody; then Update; then the destroys asked
    /// for during the frame. Code run between frames counts as the end of the last one.
    /// </summary>
    public static class PlayerLoop
    {
        public static void Run(int frames, float frameTime)
        {
            Object.DestroyPending();
            for (int frame = 0; frame < frames; ++frame)
            {
                Time.time += frameTime;
                // The tolerance keeps float rounding from moving a step off the frame it falls on.
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Send("FixedUpdate");
                    foreach (var body in GameObject.All<Rigidbody>())
                    {
                        if (body.gameObject.activeSelf)
                        {
                            body.velocity += Physics.gravity * Time.deltaTime;
                            body.transform.position += body.velocity * Time.deltaTime;
                        }
                    }
                }
                Time.deltaTime = frameTime;
                Send("Update");
                Object.DestroyPending();
            }
        }

        private static void Send(string message)
        {
            foreach (var behaviour in GameObject.All<Behaviour>())
            {
                if (behaviour.m_live)
                {
                    behaviour.Send(message);
                }
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
