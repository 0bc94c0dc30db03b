// Stand-in for the Unity engine (UnityEngine): the built-in components the game uses. Renderers,
// lights keep their state without drawing; animators and particles print what they are asked to
// play (the end of an animation is passed in by the host); the orthographic camera maps
// between world and viewport, and Physics2D.OverlapPoint tests the box colliders of the scene.
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Sprite : Object { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipY { get; set; }
    }

    public sealed class Light : Behaviour { }

    public sealed class Canvas : Behaviour { }

    public sealed class ParticleSystem : Component
    {
        public void Play() { Engine.Log($"[particles] {name}"); }
    }

    public sealed class Animator : Behaviour
    {
        public void Play(string stateName) { Play(stateName, -1); }

        public void Play(string stateName, int layer)
        {
            Engine.Log($"[anim] {name}: {stateName}");
        }

        /// <summary>Seeks the playing state; there are no frames to seek here.</summary>
        public void SetTime(double time) { }
    }

    public sealed class Animation : Behaviour
    {
        public string clip { get; private set; } = "";

        public void Play() { Play(""); }

        public void Play(string animation)
        {
            clip = animation;
            Engine.Log($"[animation] {name}: {animation}");
        }
    }

    /// <summary>An orthographic camera looking down z at its transform's position.</summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) / (2f * orthographicSize * aspect) + 0.5f,
                               (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
                               c.y + (position.y - 0.5f) * 2f * orthographicSize, c.z + position.z);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        internal abstract bool Contains(Vector2 point);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
        public Vector2 offset { get; set; }

        internal override bool Contains(Vector2 point)
        {
            var c = transform.position;
            return System.Math.Abs(point.x - c.x - offset.x) <= size.x / 2f && System.Math.Abs(point.y - c.y - offset.y) <= size.y / 2f;
        }
    }

    public static class Physics2D
    {
        /// <summary>The first enabled collider of an active object that covers the point, or null.</summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Object.FindObjectsOfType<Collider2D>(false).FirstOrDefault(c => c.enabled && c.Contains(point));
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Image : Behaviour { }

    public sealed class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }
}
