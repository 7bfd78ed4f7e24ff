/*
 * Drives the player from input, runs the fire, teleport and radar abilities, and draws the camera
 * zoom and HUD. `Update` acts only in the Playing and Dead states. In Dead it waits out
 * `deathTime`, then calls `SpawnLife` on Fire or when no lives remain. `chargeLevel`, ranging from
 * 0 to 4, is the resource shared by every ability: firing needs more than 1, teleporting more than
 * 2, and the radar drains it, while it regenerates when no ability is active. The game lifecycle
 * hooks reset position, facing and charge, and `OnGUI` draws four charge gauges plus radar
 * markers.
 */
using UnityEngine;

public class PlayerController : CharacterCore {
	private const float MAX_VISIBLE_TILES = 20;

	/// <summary>
	/// Input is ignored until `Time.time` passes this value, which is set 0.25 s after a spawn.
	/// </summary>
	private float debounceTimer = -1;

	[HideInInspector]
	public Vector2 velocity = new Vector2(0, 0);

	[HideInInspector]
	public float horizontal_momentum;
	[HideInInspector]
	public float vertical_momentum;

	public AudioClip fireSound;
	public AudioClip hurtSound;
	public AudioClip teleportSound;
	AudioSource thrustAudioSource;
	public GameObject bulletPrefab;
	public GameObject teleportPrefab;

	float blinkTime;
	float fireTime;
	float chargeLevel;
	float deathTime = -1;

	public Texture2D radarIcon;
	public Sprite bulletIcon;

	bool showRadar;
	float teleportTime;

	GameObject teleportEffect;

	/// <summary>
	/// A dead zone of 0.2 maps the axis to -1, 0 or 1.
	/// </summary>
	public int HorizontalDirection {
		get {
			float hDir = Input.GetAxisRaw("Horizontal");
			if(Mathf.Abs(hDir) < 0.2) {
				return 0;
			}
			return hDir < 0 ? -1 : 1;
		}
	}

	public int VerticalDirection {
		get {
			float vDir = Input.GetAxisRaw("Vertical");
			if(Mathf.Abs(vDir) < 0.2) {
				return 0;
			}
			return vDir < 0 ? -1 : 1;
		}
	}

	public Vector2 FindStartPoint() {
		return new Vector2(65f, 65.5f);
	}

	public override void OnGameStart() {
		GameManager.lives = 3;
		tileMap.NewLevel();
		SetFacing(Vector2.up, false);
		chargeLevel = 1.0f/2;
		showRadar = false;
	}

	public override void OnLevelStart() {
		GameManager.instance.StartLife();

		SetFacing(Vector2.up, false);
	}

	public override void OnPlayerSpawn() {
		debounceTimer = Time.time+0.25f;
		deathTime = 0;
		origin = FindStartPoint();
		velocity = Vector2.zero;
		GetComponent<SpriteRenderer>().material.SetFloat("_SaturationShift", 0f);
		GetComponent<SpriteRenderer>().material.SetFloat("_ValueShift", 0f);
		// A respawn restores the charge to at least 0.5.
		if(chargeLevel < 0.5f) {
			chargeLevel = 0.5f;
		}
		showRadar = true;
		SetFacing(Vector2.up, false);
		GameManager.instance.StartLife();
	}

	public override void OnLifeStart() {
		InfestationManager.Purge(this);
	}

	public override void OnPlayerDeath() {
		deathTime = 1;
		gameObject.GetComponent<SpriteAnimationManager>().SwitchAnimation ("Dead");
		gameObject.GetComponent<SpriteAnimationManager>().PlayOnce ("Fail");
		audioSource.PlayOneShot(deathSound);
	}

	public override void Start() {
		base.Start();
		origin = FindStartPoint();
		SetFacing(Vector2.up, false);
	}

	public void Update() {
		switch(GameManager.state) {
			case GameState.Dead:
				showRadar = false;
				teleportTime = 0;
				if(teleportEffect != null) {
					Destroy(teleportEffect);
					teleportEffect = null;
				}

				// `OnPlayerDeath` sets 1 s, so the respawn check waits that long.
				deathTime -= Time.deltaTime;
				if(deathTime > 0) {
					return;
				}

				if(Input.GetButtonDown("Fire") || GameManager.lives == 0) {
					GameManager.instance.SpawnLife();
				}
				return;
			case GameState.Playing:
				break;
			default:
				return;
		}

		// The radar drains 0.02 per second and shuts off at 0. Otherwise the charge refills at 0.2
		// per second, so going from 0 to 4 takes 20 s, and only while not firing or teleporting.
		if(showRadar) {
			chargeLevel -= Time.deltaTime * 0.02f;
			if(chargeLevel < 0) {
				chargeLevel = 0;
				showRadar = false;
			} else {
				GetComponent<SpriteAnimationManager>().PlayOnce("Channel");
			}
		} else if(chargeLevel < 4 && fireTime <= 0 && teleportTime <= 0) {
			chargeLevel += Time.deltaTime * 0.2f;
			if(chargeLevel > 4) {
				chargeLevel = 4;
			}
		}

		// Infestation costs 0.3 health per second.
		if(isInfested) {
			GameManager.instance.SetHealth(GameManager.health - Time.deltaTime * 0.3f);
		}

		if(blinkTime > 0) {
			blinkTime -= Time.deltaTime;

			// The hue toggles every 0.05 s while the blink runs and resets at the end.
			if(blinkTime <= 0 || Mathf.Floor(blinkTime * 20) % 2 == 0) {
				GetComponent<SpriteRenderer>().material.SetFloat("_HueShift", 0.0f);
			} else {
				GetComponent<SpriteRenderer>().material.SetFloat("_HueShift", 0.4f);
			}
		}

		// While firing, debouncing or at zero health, movement and actions are skipped and the
		// radar is hidden.
		if(Time.time > debounceTimer && GameManager.health > 0 && fireTime <= 0f) {
			DoAction();
			DoMovement();
		} else {
			showRadar = false;
		}

		if(fireTime > 0) {
			fireTime -= Time.deltaTime;
			// Over the 1.5 s fire time this consumes about 1 charge. Teleporting consumes about 2
			// over its 1 s.
			chargeLevel -= Time.deltaTime / 1.5f;
		}

		if(teleportTime > 0) {
			teleportTime -= Time.deltaTime;
			chargeLevel -= Time.deltaTime * 2;
			if(teleportEffect == null) {
				teleportEffect = Instantiate(teleportPrefab, transform);
			}
			// Between 0.75 and 0.5 s remaining the effect sits at the muzzle offset. From 0.5 to
			// 0.4 it is lerped to the centre, with the lerp factor clamped at 1. Below 0.4 it
			// drifts and grows.
			if(teleportTime > 0.5f && teleportTime <= 0.75f) {
				teleportEffect.transform.localPosition = new Vector3(0.3f, 1.9f, -1);
			} else if(teleportTime > 0f) {
				if(teleportTime > 0.4f) {
					teleportEffect.transform.localPosition = Vector3.Lerp(new Vector3(0.3f, 1.9f, -1), new Vector3(0, 0, -1), (0.5f - teleportTime) * 16);
				} else {
					teleportEffect.transform.localPosition = Vector3.Lerp(new Vector3(0f, 0.2f, -1), new Vector3(0, 0, -1), 0.4f - teleportTime);
					teleportEffect.transform.localScale = Vector3.one * (0.4f + (0.5f - teleportTime) * 6);
				}
			} else {
				// When the teleport ends, an infested player leaves a hazard and is purged. The
				// player then lands on a random unblocked whole tile. `Random.Range` excludes the
				// maximum, so x is between 1 and MAP_WIDTH-2.
				if(isInfested) {
					PulseBehaviour bullet = bulletPrefab.gameObject.GetComponent<PulseBehaviour>();
					Instantiate(bullet.hazardPrefab, transform.position, Quaternion.identity);
					InfestationManager.Purge(this);
				}
				Destroy(teleportEffect);
				teleportEffect = null;

				Vector2 target;
				do {
					target = new Vector2(Random.Range(1, TileMap.MAP_WIDTH-1), Random.Range(1, TileMap.MAP_HEIGHT-1));
				} while(BlockedAt(target));

				origin = target;
			}
		} else if(teleportEffect != null) {
			Destroy(teleportEffect);
			teleportEffect = null;
		}
	}

	public void DoMovement() {
		if(showRadar || teleportTime > 0) {
			return;
		}

		int hDir = HorizontalDirection;
		int vDir = VerticalDirection;

		// Momentum is smoothed toward axis input times speed. Vertical input is negated because
		// map y grows downward.
		horizontal_momentum = Utility.Approach(horizontal_momentum, Input.GetAxisRaw("Horizontal") * speed, 0.4f, 0.1f);
		velocity.x = horizontal_momentum;

		vertical_momentum = Utility.Approach(vertical_momentum, Input.GetAxisRaw("Vertical") * -speed, 0.4f, 0.1f);
		velocity.y = vertical_momentum;

		SetFacing(velocity, hDir != 0 || vDir != 0);

		velocity = Move(velocity);
	}

	void DoAction() {
		if(GameManager.state != GameState.Playing) {
			showRadar = false;
			return;
		}

		// Firing needs more than 1 charge. The 1.5 s `fireTime` blocks movement and actions in
		// `Update`, and the bullet spawns as a child at the muzzle offset.
		if(Input.GetButtonDown("Fire") && chargeLevel > 1) {
			fireTime = 1.5f;
			SetFacing(Vector2.up, false);
			gameObject.GetComponent<SpriteAnimationManager>().PlayOnce ("Activate");
			audioSource.PlayOneShot(fireSound);
			Instantiate(bulletPrefab, transform.position + new Vector3(0.3f, 1.9f, -1), Quaternion.identity, transform);
		}
		if(Input.GetButtonDown("Teleport") && chargeLevel > 2) {
			GetComponent<SpriteAnimationManager>().PlayOnce("Teleport");
			audioSource.PlayOneShot(teleportSound);
			teleportTime = 1;
		}

		// The radar stays on only while the button is held.
		if(Input.GetButtonDown("Radar")) {
			showRadar = true;
		} else if(!Input.GetButton("Radar")) {
			showRadar = false;
		}
	}

	public override Vector2 Move(Vector2 v) {
		return base.Move(v);
	}

	int lastHeight;

	public void LateUpdate() {
		Camera overlay = GameObject.FindWithTag("OverlayCamera").GetComponent<Camera>();

		// Picks the smallest whole zoom that shows at most MAX_VISIBLE_TILES (20) tiles
		// vertically at 16 px per tile. For example, 1080 px gives 67.5 tiles at zoom 1 and 22.5
		// at zoom 3, so zoom 4 gives 16.875 and orthographicSize 8.4375.
		if(Screen.height != lastHeight) {
			lastHeight = Screen.height;
			float zoomWhole = 0f;
			float visibleTiles;
			do {
				zoomWhole += 1;
				visibleTiles = Mathf.Floor(Screen.height / 16f / zoomWhole);
			} while(visibleTiles > MAX_VISIBLE_TILES);
			// The unfloored tile count is used, and `orthographicSize` is half the visible height.
			Camera.main.orthographicSize = (Screen.height / 16f / zoomWhole) / 2;
			overlay.orthographicSize = Camera.main.orthographicSize;
		}
	}

	/// <summary>
	/// Draws a circle whose diameter is 5% of the screen height. It has a transparent outside, a
	/// black ring, and a clockwise fill that starts at the top. A fill of 1 or more is full, and 0
	/// or less is empty.
	/// </summary>
	Texture2D DrawGauge(float fill) {
		int sz = (int) (Screen.height * 0.05f);

		Texture2D gauge = new Texture2D(sz, sz, TextureFormat.ARGB32, false);
		int half = sz / 2;
		int halfSq = half * half;
		int inset = (int) Mathf.Pow(half-1.5f, 2);
		float angle;
		for(int y = 0; y < sz; y++) {
			for(int x = 0; x < sz; x++) {
				int distSq = (x - half) * (x - half) + (y - half) * (y - half);
				if(distSq > halfSq) {
					gauge.SetPixel(x, y, new Color (0, 0, 0, 0));
				} else if(distSq > inset) {
					gauge.SetPixel(x, y, new Color(0, 0, 0, 1));
				} else {
					angle = Mathf.Atan2(x-half, y-half) / (Mathf.PI * 2);
					if(angle < 0) {
						angle += 1f;
					}
					if (angle < fill || fill == 1) {
						gauge.SetPixel(x, y, new Color(0, 0.87f, 0.87f));
					} else {
						gauge.SetPixel(x, y, new Color(0, 0, 0));
					}
				}
			}
		}
		gauge.Apply();
		return gauge;
	}

	public void OnGUI() {
		float radarIconSize = Screen.height * 0.05f;

		float normSize = 1.2f * radarIconSize / Screen.width;
		float start = 0.99f - normSize;
		for(int i = 0; i < 4; i++) {
			// For example, charge 2.5 gives full gauges 0 and 1, a half-filled gauge 2 and an
			// empty gauge 3.
			Texture2D gauge = DrawGauge(chargeLevel - i);
			GameManager.DrawTexture(gauge, start - i * normSize, 0.002f, 0.05f, 0.05f);
			// Textures are built each call and destroyed right after drawing.
			Destroy(gauge);
		}

		if(showRadar) {
			// The cost on each OnGUI call scales with the number of infested characters. When the
			// charge cannot cover it, the radar is turned off.
			float cost = InfestationManager.infestedChars.Count * Time.deltaTime * 0.01f;
			if(chargeLevel < cost) {
				showRadar = false;
				return;
			} else {
				chargeLevel -= cost;
			}

			Vector3 ourOrig = transform.position - Vector3.up;
			foreach(CharacterCore obj in InfestationManager.infestedChars) {
				if(obj == this) {
					continue;
				}
				Rect rect = new Rect(0, 0, 32, 32);
				Vector3 dir = obj.transform.position - transform.position;

				dir.y *= -1;
				// Markers sit 1 unit out from a point one unit below the player for targets within
				// 15, rising linearly to 2 units at 55 or more. For example, a target 35 away
				// gives 1.5.
				float offset = Mathf.Clamp((dir.magnitude-15)/40, 0, 1) + 1;
				rect.center = Camera.main.WorldToScreenPoint(ourOrig + dir.normalized * offset);
				GUI.DrawTexture(rect, radarIcon, ScaleMode.ScaleToFit);
			}
		}
	}

	public void PlayHurtSound() {
		audioSource.PlayOneShot(hurtSound);
	}
}
