// Stand-in for Unity's engine: the built-in components and assets the game uses: Camera (orthographic, screen 720x1280),
// Physics.Raycast over BoxColliders, Animation with clip lengths, SpriteRenderer, audio, particles, text and textures.
// They draw and play nothing; they keep their values (public/[SerializeField] fields are copied by Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;

		/// <summary>
		/// Here the aspect is always Screen.width / Screen.height and read-only; Unity's camera
		/// aspect can also be set.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// the camera looks along +z; its rotation and scale are ignored
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (w.y - c.y) / (2f * orthographicSize) + 0.5f, w.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 v = WorldToViewportPoint(w);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), new Vector3(0f, 0f, 1f)); }
	}

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	/// <summary>
	/// Only the collider is filled in here; Unity's hit also gives point, normal and distance.
	/// </summary>
	public struct RaycastHit
	{
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		// hits the BoxColliders of active scene objects that the ray's line passes through (box about the
		// world position, size times lossy scale, no rotation); nearest entry first, then the smaller box.
		// Unlike Unity, a box holding the ray's origin or behind it counts too (2D scenes often sit at the camera's z).
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			float best = float.PositiveInfinity, bestArea = float.PositiveInfinity;
			bool hit = false;
			foreach (GameObject root in EngineLoop.Roots)
				foreach (BoxCollider box in root.GetComponentsInChildren<BoxCollider>())
				{
					Vector3 s = box.transform.lossyScale;
					Vector3 c = box.transform.position;
					Vector3 h = Vector3.Scale(s, box.size) * 0.5f;
					h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
					if (!Slab(ray.origin.x, ray.direction.x, c.x, h.x, out float n0, out float f0)
						|| !Slab(ray.origin.y, ray.direction.y, c.y, h.y, out float n1, out float f1)
						|| !Slab(ray.origin.z, ray.direction.z, c.z, h.z, out float n2, out float f2)) continue;
					float near = Math.Max(n0, Math.Max(n1, n2)), far = Math.Min(f0, Math.Min(f1, f2));
					float area = h.x * h.y;
					if (near > far || near > best || (near == best && area >= bestArea)) continue;
					best = near;
					bestArea = area;
					hit = true;
					hitInfo = new RaycastHit { collider = box };
				}
			return hit;
		}

		static bool Slab(float o, float d, float c, float h, out float near, out float far)
		{
			near = float.NegativeInfinity;
			far = float.PositiveInfinity;
			if (Math.Abs(d) < 1e-7f) return o >= c - h && o <= c + h;
			float t1 = (c - h - o) / d, t2 = (c + h - o) / d;
			near = Math.Min(t1, t2);
			far = Math.Max(t1, t2);
			return true;
		}
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

	public sealed class AnimationClip : Object
	{
		public float length;
	}

	public sealed class AnimationState
	{
		public AnimationClip clip;
		public float time;
		public WrapMode wrapMode;
		public float length { get { return clip.length; } }
	}

	// plays a clip for its length in scaled time (Loop: until Stop); stops when disabled
	public sealed class Animation : Behaviour
	{
		[SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
		public WrapMode wrapMode;
		[NonSerialized] Dictionary<string, AnimationState> m_States;
		[NonSerialized] AnimationState m_Playing;

		public AnimationClip clip { get { return clips.Count > 0 ? clips[0] : null; } }
		public bool isPlaying { get { return m_Playing != null; } }

		public AnimationState this[string name]
		{
			get
			{
				if (m_States == null)
				{
					m_States = new Dictionary<string, AnimationState>();
					foreach (AnimationClip c in clips)
						m_States[c.name] = new AnimationState { clip = c };
				}
				return m_States.TryGetValue(name, out AnimationState s) ? s : null;
			}
		}

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			if (!gameObject.activeInHierarchy) return false;
			if (m_Playing != null && m_Playing != s) m_Playing.time = 0f;
			s.time = 0f;
			s.wrapMode = wrapMode;
			m_Playing = s;
			return true;
		}

		public void Stop()
		{
			if (m_Playing != null) m_Playing.time = 0f;
			m_Playing = null;
		}

		void Update()
		{
			if (m_Playing == null) return;
			m_Playing.time += Time.deltaTime;
			if (m_Playing.wrapMode != WrapMode.Loop && m_Playing.time >= m_Playing.length) Stop();
		}

		void OnDisable() { Stop(); }
	}

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public sealed class Texture2D : Object
	{
	}

	public sealed class Sprite : Object
	{
	}

	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public sealed class TextAsset : Object
	{
		[SerializeField] string m_Text;

		public TextAsset(string text) { m_Text = text; }
		public string text { get { return m_Text; } }
	}

	// keeps duration and start lifetime (Unity's defaults: 5 s each); emits nothing
	public sealed class ParticleSystem : Component
	{
		public float duration = 5f;
		public float startLifetime = 5f;

		public MainModule main { get { return new MainModule(this); } }

		public struct MainModule
		{
			readonly ParticleSystem m_System;
			internal MainModule(ParticleSystem system) { m_System = system; }
			public float duration { get { return m_System.duration; } }
			public float startLifetimeMultiplier { get { return m_System.startLifetime; } }
		}
	}
}
