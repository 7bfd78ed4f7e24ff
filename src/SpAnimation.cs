using UnityEngine;

/// <summary>
/// A sprite animation.
/// </summary>

[System.Serializable]
public class SpAnimation
{
	public string name = string.Empty;

	/// <summary>
	/// The Sprite frames of animation. 
	/// </summary>
	public Sprite[] sprites; 

	/// <summary>
	/// How fast the animation is playing (milliseconds between sprites)
	/// </summary>
	public float frameMS = 16;

	/// <summary>
	/// Total time in millisecond that the complete animation takes.
	/// </summary>
	public float duration { get { return sprites.Length * frameMS; } }

	public int frames { get { return sprites.Length; } }

	public Sprite GetSprite(float step)
	{

		try{
			// The step in ms is converted to a frame index and clamped to the last frame, so a
			// step past the end holds the final sprite.
			return sprites[Mathf.Clamp(Mathf.FloorToInt(step / frameMS), 0, frames-1)];
		}
		catch (System.Exception ex)
		{
			Debug.Log("Variables changed in the inspector or assets were reloaded. Out of index exception ignored. \nHit play to reset sprite in scene view.");
			return null;
		}
	}
}
