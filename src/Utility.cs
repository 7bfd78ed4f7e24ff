using UnityEngine;

public static class Utility {
	/// <summary>
	/// Moves value toward target by at most speedUp while its size grows and by at most slowDown while
	/// it shrinks or changes sign, never past the target.
	/// </summary>
	public static float Approach(float value, float target, float speedUp, float slowDown) {
		if(value < target) {
			value += value >= 0 ? speedUp : slowDown;
			return value > target ? target : value;
		}
		if(value > target) {
			value -= value <= 0 ? speedUp : slowDown;
			return value < target ? target : value;
		}
		return value;
	}

	public static void DrawDebugRect(Vector3 min, Vector3 max) {
		Debug.DrawLine(min, new Vector3(max.x, min.y, min.z));
		Debug.DrawLine(new Vector3(max.x, min.y, min.z), max);
		Debug.DrawLine(max, new Vector3(min.x, max.y, min.z));
		Debug.DrawLine(new Vector3(min.x, max.y, min.z), min);
	}
}
