// A plain stand-in for the Unity engine: time, input, randomness, the screen, cameras, GUI and logging.
// Nothing is drawn: GUI keeps the frame's draws for the host to read.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Time {
		public static float deltaTime;
		public static float time;
	}

	/// <summary>
	/// The host sets the frame's input; a button is down only in the first frame after Set.
	/// </summary>
	public static class Input {
		static float horizontal, vertical;
		static HashSet<string> held = new HashSet<string>();
		internal static HashSet<string> down = new HashSet<string>();

		public static void Set(float horizontal, float vertical, params string[] buttons) {
			Input.horizontal = horizontal;
			Input.vertical = vertical;
			held = new HashSet<string>(buttons);
			down = new HashSet<string>(buttons);
		}

		public static float GetAxisRaw(string axisName) {
			return axisName == "Horizontal" ? horizontal : axisName == "Vertical" ? vertical : 0;
		}

		public static bool GetButton(string buttonName) {
			return held.Contains(buttonName);
		}

		public static bool GetButtonDown(string buttonName) {
			return down.Contains(buttonName);
		}
	}

	public static class Random {
		static System.Random random = new System.Random();

		public static float value { get { return (float)random.NextDouble(); } }

		public static int Range(int min, int max) {
			return random.Next(min, max);
		}
	}

	public static class Screen {
		public static int width = 1920;
		public static int height = 1080;
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		public static void DrawLine(Vector3 start, Vector3 end) {
		}
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5;

		public static Camera main {
			get { return GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>(); }
		}

		/// <summary>
		/// Orthographic: the camera's position at the screen's centre, orthographicSize world units up
		/// to the top edge, screen y up.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 d = position - transform.position;
			float scale = Screen.height / (2 * orthographicSize);
			return new Vector3(Screen.width / 2f + d.x * scale, Screen.height / 2f + d.y * scale, d.z);
		}
	}

	public enum ScaleMode { ScaleToFit }

	public static class GUI {
		public static List<(Rect position, Texture image)> draws = new List<(Rect, Texture)>();

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.ScaleToFit) {
			draws.Add((position, image));
		}
	}
}
