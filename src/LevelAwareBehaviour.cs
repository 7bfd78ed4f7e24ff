using UnityEngine;

/// <summary>
/// Receives GameManager's game, level and life events while it is enabled.
/// </summary>
public class LevelAwareBehaviour : MonoBehaviour {
	public virtual void OnGameStart() {
	}

	public virtual void OnLevelStart() {
	}

	public virtual void OnPlayerSpawn() {
	}

	public virtual void OnLifeStart() {
	}

	public virtual void OnPlayerDeath() {
	}

	// Not in Awake or Start: InfestationManager and CharacterCore declare their own, which would hide
	// these.
	void OnEnable() {
		GameManager.behaviours.Add(this);
	}

	// Destroying an object disables it first, so this also runs on destroy.
	void OnDisable() {
		GameManager.behaviours.Remove(this);
	}
}
