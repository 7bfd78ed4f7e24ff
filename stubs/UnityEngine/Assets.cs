// A plain stand-in for the Unity engine: textures, sprites, renderers, sound and particles. Pixels are
// stored for real; renderers, sound and particles only keep what they are given.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextureFormat { ARGB32 }
	public enum SpriteMeshType { FullRect }

	public class Texture : Object {
		public int width, height;
	}

	public class Texture2D : Texture {
		Color[] pixels;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = true) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) {
			// Coordinates are not checked here: an x past the width reads from the next row, and
			// anything outside the array throws, where Unity clamps or repeats by the texture's
			// wrap mode.
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color) {
			pixels[y * width + x] = color;
		}

		/// <summary>
		/// Does nothing here, where Unity uploads the set pixels to the GPU.
		/// </summary>
		public void Apply() {
		}
	}

	public class Sprite : Object {
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;
		public float pixelsPerUnit;
		public Vector4 border;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) {
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
		}
	}

	public class Material : Object {
		public Color color;
		public Dictionary<string, object> values = new Dictionary<string, object>();

		public void SetFloat(string name, float value) {
			values[name] = value;
		}

		public void SetColor(string name, Color value) {
			values[name] = value;
		}
	}

	public class Renderer : Component {
		Material _material;
		public Material material {
			get { return _material ??= new Material(); }
		}
	}

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
	}

	public class MeshRenderer : Renderer {
	}

	public class TextMesh : Component {
		public string text;
	}

	public class AudioClip : Object {
	}

	public class AudioSource : Behaviour {
		public AudioClip lastOneShot;

		/// <summary>
		/// Plays nothing and only remembers the clip, where Unity plays it.
		/// </summary>
		public void PlayOneShot(AudioClip clip) {
			lastOneShot = clip;
		}
	}

	public class Collision2D {
		public GameObject gameObject;
	}

	public class HideInInspector : Attribute {
	}

	public class RequireComponent : Attribute {
		public RequireComponent(Type type) {
		}
	}

	/// <summary>
	/// Keeps its settings only; each module writes through to its own particle system.
	/// </summary>
	public class ParticleSystem : Component {
		Color startColor;
		float startSpeed, rateOverTime, xMultiplier, yMultiplier;
		Vector3 shapePosition;

		public MainModule main { get { return new MainModule { ps = this }; } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule { ps = this }; } }
		public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
		public ShapeModule shape { get { return new ShapeModule { ps = this }; } }

		public struct MinMaxCurve {
			public float constant;
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
		}

		public struct MinMaxGradient {
			public Color color;
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
		}

		public struct MainModule {
			internal ParticleSystem ps;
			public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value.color; } }
			public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value.constant; } }
		}

		public struct VelocityOverLifetimeModule {
			internal ParticleSystem ps;
			public float xMultiplier { get { return ps.xMultiplier; } set { ps.xMultiplier = value; } }
			public float yMultiplier { get { return ps.yMultiplier; } set { ps.yMultiplier = value; } }
		}

		public struct EmissionModule {
			internal ParticleSystem ps;
			public MinMaxCurve rateOverTime { get { return ps.rateOverTime; } set { ps.rateOverTime = value.constant; } }
		}

		public struct ShapeModule {
			internal ParticleSystem ps;
			public Vector3 position { get { return ps.shapePosition; } set { ps.shapePosition = value; } }
		}
	}
}
