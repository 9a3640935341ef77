// Stand-in for the rest of the Unity engine surface that the game calls: Debug (to the console),
// Time, Input fed by the host, Cursor, Application settings from the host, the serialization
// attributes, plain physics (CharacterController.Move grounds at y = 0), and components that only
// keep their state (Rigidbody, WheelCollider, TrailRenderer, Animator, AudioSource, Camera).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Write("", message);
        public static void LogWarning(object message) => Engine.Write("Warning: ", message);
        public static void LogError(object message) => Engine.Write("Error: ", message);
    }

    public static class Time
    {
        public static float time => Engine.Time;
        public static float deltaTime => Engine.DeltaTime;
    }

    public enum KeyCode
    {
        None, B, F, K, P, V, Tab, Return, Space, LeftControl
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// GetKey is true only in the frame a key goes down, unlike Unity, where it stays true for
        /// every frame the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// Only the Jump button exists here, mapped to Space, where Unity reads its buttons from
        /// the Input Manager.
        /// </summary>
        public static bool GetButtonDown(string button) => button == "Jump" && GetKeyDown(KeyCode.Space);
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out float value) ? value : 0f;

        /// <summary>Host side: the keys go down in the next frame and up in the one after.</summary>
        public static void Press(params KeyCode[] keys) => Engine.Press(keys);

        /// <summary>Host side: the axis keeps this value until it is set again.</summary>
        public static void SetAxis(string axis, float value) => axes[axis] = value;
    }

    public enum CursorLockMode
    {
        None, Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public enum RuntimePlatform
    {
        WindowsPlayer, LinuxPlayer, WebGLPlayer
    }

    public static class Application
    {
        /// <summary>
        /// Settable here and read-only in Unity, so the host picks the platform.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WebGLPlayer;
        public static string absoluteURL { get; set; } = "";
        public static string dataPath { get; set; } = "";

        public static void Quit() => Engine.Quit();
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Collider : Component
    {
        public PhysicMaterial material { get; set; } = new PhysicMaterial();
        public bool enabled { get; set; } = true;
    }

    public class PhysicMaterial : Object
    {
        public float staticFriction { get; set; } = 0.6f;
    }

    public class ControllerColliderHit
    {
        public GameObject gameObject { get; set; }
        public Vector3 moveDirection { get; set; }
    }

    public class CharacterController : Collider
    {
        public float slopeLimit { get; set; }
        public float stepOffset { get; set; }
        public float skinWidth { get; set; }
        public float minMoveDistance { get; set; }
        public Vector3 center { get; set; }
        public float radius { get; set; }
        public float height { get; set; }
        public bool isGrounded { get; private set; }

        /// <summary>Moves the transform, keeping it at or above the ground at y = 0.</summary>
        public void Move(Vector3 motion)
        {
            // Move ignores every collider but the ground plane at y = 0 and returns nothing,
            // unlike Unity, which returns CollisionFlags; a disabled controller does not move.
            if (!enabled)
            {
                return;
            }
            Vector3 p = transform.position + motion;
            isGrounded = p.y <= 0;
            if (isGrounded)
            {
                p.y = 0;
            }
            transform.position = p;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 centerOfMass { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public struct WheelFrictionCurve
    {
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
    }

    public class WheelCollider : Collider
    {
        public float steerAngle { get; set; }
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        /// <summary>
        /// Grounded here means the wheel's transform is at most 0.5 above y = 0, where Unity's
        /// WheelCollider casts against colliders.
        /// </summary>
        public bool isGrounded => transform.position.y <= 0.5f;
        public WheelFrictionCurve forwardFriction { get; set; }
        public WheelFrictionCurve sidewaysFriction { get; set; }

        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold)
        {
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }

        /// <summary>No ground collider is simulated, so there is never a hit.</summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            return false;
        }
    }

    public class TrailRenderer : Component
    {
        public bool emitting { get; set; }
    }

    public class Animation : Behaviour
    {
    }

    /// <summary>No clips are played: it records the state asked for and the parameters set.</summary>
    public class Animator : Behaviour
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string state { get; private set; } = "";
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }

        public void Play(string stateName, int layer)
        {
            state = stateName;
            Debug.Log(gameObject.name + " plays " + stateName);
        }

        public void SetFloat(string name, float value) => parameters[name] = value;
        /// <summary>
        /// The damped overload sets the value at once and ignores dampTime and deltaTime, where
        /// Unity moves the parameter toward the value over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public float volume { get; set; } = 1f;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
