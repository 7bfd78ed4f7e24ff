using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the game: its state, score, lives and health, and the events sent to every
/// LevelAwareBehaviour.
/// </summary>
public class GameManager : MonoBehaviour {
	public static GameManager instance;
	public static List<LevelAwareBehaviour> behaviours = new List<LevelAwareBehaviour>();

	public static GameState state;
	public static int score;
	public static int lives;
	public static float health;

	void Awake() {
		instance = this;
	}

	void Start() {
		score = 0;
		state = GameState.LevelLoad;
		Send(b => b.OnGameStart());
		Send(b => b.OnLevelStart());
	}

	/// <summary>
	/// Each event goes to a copy of the list, since a handler may add behaviours to it (OnLevelStart
	/// builds the crowd).
	/// </summary>
	static void Send(Action<LevelAwareBehaviour> e) {
		foreach(LevelAwareBehaviour b in behaviours.ToArray()) {
			e(b);
		}
	}

	public void StartLife() {
		health = 1;
		state = GameState.Playing;
		Send(b => b.OnLifeStart());
	}

	public void SetHealth(float value) {
		health = value;
		if(health <= 0 && state == GameState.Playing) {
			lives -= 1;
			state = GameState.Dead;
			Send(b => b.OnPlayerDeath());
		}
	}

	public void SpawnLife() {
		if(lives > 0) {
			state = GameState.Spawning;
			Send(b => b.OnPlayerSpawn());
		} else {
			state = GameState.GameOver;
		}
	}

	public void EndGame() {
		state = GameState.GameOver;
	}

	public static bool IsRunning() {
		return state == GameState.Playing;
	}

	/// <summary>
	/// x is a fraction of the screen's width; y, w and h are fractions of its height.
	/// </summary>
	public static void DrawTexture(Texture2D texture, float x, float y, float w, float h) {
		GUI.DrawTexture(new Rect(x * Screen.width, y * Screen.height, w * Screen.height, h * Screen.height), texture);
	}
}
