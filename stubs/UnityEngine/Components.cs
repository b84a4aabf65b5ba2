// Stand-in for Unity's built-in components that the scripts touch: Camera, Animator (holds the
// parameters and state set on it; no animation runs), AudioSource (no sound: Play sets
// isPlaying), SpriteRenderer, Rigidbody2D (velocity, moved in Physics2D.cs), Collider2D and CanvasGroup;
// and the attributes the scripts carry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float aspect { get; set; } = 16f / 9f;
        public float orthographicSize { get; set; } = 5f;

        // The main camera: the first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam && cam.enabled) return cam;
                }
                return null;
            }
        }

        // Orthographic view looking down +z from the camera's position.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var d = position - transform.position;
            return new Vector3(d.x / (2 * orthographicSize * aspect) + 0.5f, d.y / (2 * orthographicSize) + 0.5f, d.z);
        }
    }

    public struct AnimatorStateInfo
    {
        public float length { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }

        public void SetBool(string name, bool value) => m_Params[name] = value;
        public void SetFloat(string name, float value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out var v) && v is true;
        public void Play(string stateName) => currentState = stateName;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
    }

    public class Collider2D : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
