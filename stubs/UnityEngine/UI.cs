// Stand-in for Unity's UI, rendering state, animation, video, events and immediate-mode GUI: state is kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public struct CharacterInfo
    {
        public int index;
        public int advance;
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }

        // Glyph metrics are not rebuilt: every glyph advances 0.6 of the font size.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { index = ch, advance = Mathf.RoundToInt(size * 0.6f) };
            // Always reports success, while Unity returns false for a character that has not yet
            // been requested into the font texture.
            return true;
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        // The labels drawn by OnGUI; the host reads and clears them when it draws the screen.
        public static List<string> Labels = new List<string>();

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Labels.Add(text);
        }

        /// <summary>
        /// Begin/EndVertical do nothing here, so labels are only collected in call order, while
        /// Unity lays out the controls between the two calls in a column.
        /// </summary>
        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            // Only the name and color are copied, while Unity's copy constructor takes the
            // source's shader and all of its properties.
            name = source.name;
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        int owner;

        // As in Unity, reading material(s) gives this renderer its own copies first, so assets and clones keep theirs.
        public Material[] materials
        {
            get
            {
                if (owner != GetInstanceID())
                {
                    sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m));
                    owner = GetInstanceID();
                }
                return (Material[])sharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                owner = GetInstanceID();
            }
        }

        public Material material
        {
            get
            {
                if (sharedMaterials.Length == 0) materials = new[] { new Material() };
                return materials[0];
            }
            set
            {
                materials = new[] { value };
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class AnimationClip : Object
    {
        public float length = 1;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
    }

    // Layer 0 only. A state lasts its clip's length, else 1 s.
    public class Animator : MonoBehaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        public string DefaultState;
        string state;
        float time;

        public string CurrentState { get { return state; } }

        public static int StringToHash(string name)
        {
            int h = 0;
            foreach (char c in name) h = h * 31 + c;
            return h;
        }

        // Enabling restarts the default state (the controller's first clip when none is set), as Unity does.
        void OnEnable()
        {
            AnimationClip first = runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault();
            state = DefaultState ?? (first != null ? first.name : state);
            time = 0;
        }

        void Update()
        {
            if (state != null) time += Time.deltaTime * speed / Length(state);
        }

        AnimationClip Clip(string s)
        {
            return runtimeAnimatorController == null ? null : runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == s);
        }

        float Length(string s)
        {
            AnimationClip c = Clip(s);
            return c != null ? c.length : 1;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName != state) time = 0;
            state = stateName;
            if (!float.IsNegativeInfinity(normalizedTime)) time = normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            IEnumerable<string> names = new[] { state, DefaultState };
            if (runtimeAnimatorController != null) names = names.Concat(runtimeAnimatorController.animationClips.Select(c => c.name));
            string n = names.FirstOrDefault(s => s != null && StringToHash(s) == stateNameHash);
            if (n != null) Play(n, layer, normalizedTime);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1)
        {
            // The transition duration is ignored and the new state starts at once, while Unity
            // blends from the old state over that duration.
            Play(stateName, layer);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { shortNameHash = state == null ? 0 : StringToHash(state), normalizedTime = time };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (state == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = Clip(state) ?? new AnimationClip { name = state, length = Length(state) } } };
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font = new Font("Arial");
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : Behaviour
    {
    }

    public class Slider : Selectable
    {
        public float maxValue = 1;
        float current;
        /// <summary>
        /// There is no minValue, so the range is always 0 to maxValue, and setting the value raises
        /// no event, while Unity clamps to minValue..maxValue and raises onValueChanged when the
        /// value changes.
        /// </summary>
        public float value { get { return current; } set { current = Mathf.Clamp(value, 0, maxValue); } }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    // A decoded video is not rebuilt: only the clip's length (seconds, set by the host) is kept.
    public class VideoClip : Object
    {
        public double length = 1;
    }

    // Prepare succeeds when the clip is set or the url names an existing file (a jar:file url one of the shipped StreamingAssets); playback lasts the clip's length or one second for a url.
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event ErrorEventHandler errorReceived;
        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public VideoSource source;
        public bool playOnAwake = true;
        public bool isLooping;
        public VideoRenderMode renderMode;
        public Renderer targetMaterialRenderer;
        public string targetMaterialProperty;
        public double time;
        string videoUrl;
        VideoClip videoClip;
        bool awake, preparing, starting;

        // Setting the url or the clip picks that source and drops the prepared video, as in Unity.
        public string url { get { return videoUrl; } set { Stop(); videoUrl = value; source = VideoSource.Url; } }
        public VideoClip clip { get { return videoClip; } set { Stop(); videoClip = value; source = VideoSource.VideoClip; } }
        public Texture texture { get; private set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        void OnEnable()
        {
            awake = true;
        }

        void OnDisable()
        {
            Stop();
        }

        public void Prepare()
        {
            if (!isPrepared) preparing = true;
        }

        public void Play()
        {
            Prepare();
            isPlaying = starting = true;
        }

        public void Stop()
        {
            isPlaying = isPrepared = preparing = false;
            time = 0;
        }

        void Update()
        {
            if (awake && playOnAwake) Play();
            awake = false;
            if (preparing)
            {
                preparing = false;
                string path = videoUrl == null ? null : Host.LocalPath(videoUrl);
                if (source == VideoSource.VideoClip ? videoClip == null : string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    isPlaying = false;
                    string message = source == VideoSource.Url ? "VideoPlayer cannot play url : " + videoUrl : "VideoPlayer has no clip";
                    Debug.LogError(message);
                    if (errorReceived != null) errorReceived(this, message);
                    return;
                }
                isPrepared = true;
                texture = texture ?? new RenderTexture(Screen.width, Screen.height, 0);
                if (prepareCompleted != null) prepareCompleted(this);
                return;
            }
            if (!isPlaying || !isPrepared) return;
            if (starting)
            {
                starting = false;
                Host.Print("[video] playing " + (source == VideoSource.Url ? videoUrl : videoClip.name));
                if (started != null) started(this);
            }
            double length = source == VideoSource.Url ? 1 : videoClip.length;
            time += Time.deltaTime;
            if (time < length) return;
            if (isLooping) time -= length;
            else isPlaying = false;
            if (loopPointReached != null) loopPointReached(this);
        }
    }
}
