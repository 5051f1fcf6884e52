// Stand-in for Unity's rendering, audio and animation types (UnityEngine): assets (Material, Texture, RenderTexture, Sprite, Font, AudioClip) are plain named objects, renderers hold materials, an AudioSource records what it plays (there is no sound device), an Animator records the state it was told to play.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material() { }
    }

    public class Texture : Object
    {
        public Texture() { }
    }

    public class RenderTexture : Texture
    {
        public int width;
        public int height;
    }

    public class Sprite : Object
    {
        public Sprite() { }
    }

    public class Font : Object
    {
        public Font() { }
    }

    public class AudioClip : Object
    {
        public AudioClip() { }
    }

    public class Renderer : Component
    {
        private Material[] sharedMaterials = new Material[0];

        // Unity hands out a new array each time; writing the array back is how materials change.
        public Material[] materials
        {
            get { return (Material[])sharedMaterials.Clone(); }
            set { sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public float volume = 1f;

        // No sound device: each Play/PlayOneShot is recorded here as "Play NAME" / "OneShot NAME" ("-" for no clip).
        public readonly List<string> played = new List<string>();

        private bool playing;
        private bool paused;

        public bool isPlaying { get { return playing; } }
        public bool isPaused { get { return paused; } }

        public void Play()
        {
            played.Add("Play " + ClipName(clip));
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (!playing) return;
            playing = false;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            playing = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
            played.Add("OneShot " + ClipName(clip));
        }

        private static string ClipName(AudioClip c)
        {
            return c == null ? "-" : c.name;
        }
    }

    public class Animator : Behaviour
    {
        public string currentState;

        public void Play(string stateName)
        {
            currentState = stateName;
        }
    }

    public class Projector : Behaviour
    {
        public float orthographicSize = 1f;
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }
}
