/*
 * Moves characters over a tile map, detects collisions with solid tiles and other characters,
 * turns them to face a direction, and spreads infestation on contact. Positions are kept in map
 * coordinates, where y grows downward, and `origin` converts them to and from the transform's
 * world position. `Move` resolves tile collisions one axis at a time. It then resolves overlaps
 * with other characters in `GameManager.behaviours` and notifies both sides through
 * `OnCharacterCollision`. `SetFacing` keeps `facing` in the 0–3 range so it can index `walkAnim`
 * and `idleAnim`.
 */
using UnityEngine;

public class CharacterCore : LevelAwareBehaviour {
	public float layer;

	/// <summary>
	/// Index order matches `facing`: 0 left, 1 down, 2 right, 3 up.
	/// </summary>
	protected static string[] walkAnim = { "Left", "Down", "Right", "Up" };
	protected static string[] idleAnim = { "IdleLeft", "IdleDown", "IdleRight", "IdleUp" };

	/// <summary>
	/// One sixteenth of a tile, used as the probe offset just outside hitbox edges.
	/// </summary>
	public static float PIXEL = 1.0f/16.0f;
	public static float GRAVITY = 20.0f;

	private TileMap _tileMap;
	public TileMap tileMap {
		get {
			// The object named "Map" is looked up on first access and cached after that.
			if(_tileMap == null) {
				_tileMap = GameObject.Find("Map").GetComponent<TileMap>();
			}
			return _tileMap;
		}
	}

	/// <summary>
	/// `origin` is the bottom-centre of the hitbox in map coordinates.
	/// </summary>
	public Vector2 origin {
		get {
			return WorldToMapPoint(transform.position);
		}
		set {
			transform.position = MapToWorldPoint(value, layer);
		}
	}

	public Vector2 midpoint {
		get {
			return origin - new Vector2(0, hitBoxSize.y/2);
		}
	}

	public float speed = 4.0f;
	public Vector2 hitBoxSize = new Vector2(0.6f, 0.8f);

	public Rect hitBox {
		get {
			return HitBoxAt(origin);
		}
	}

	public int facing = 1;

	public AudioClip deathSound;

	public static Vector2 WorldToMapPoint(Vector3 point) {
		return new Vector2(point.x, -point.y);
	}

	/// <summary>
	/// The y-based term makes characters lower on the map get a slightly smaller z within their
	/// layer. For example, layer 0 at y 10 gives z -0.0001.
	/// </summary>
	public static Vector3 MapToWorldPoint(Vector2 point, float layer=0) {
		return new Vector3(point.x, -point.y, layer - point.y/100000);
	}

	/// <summary>
	/// With the default size 0.6×0.8 at (5,5), the box spans x 4.7–5.3 and y 4.2–5.0.
	/// </summary>
	public Rect HitBoxAt(Vector2 pos) {
		return new Rect (pos.x - hitBoxSize.x / 2, pos.y - hitBoxSize.y, hitBoxSize.x, hitBoxSize.y);
	}

	/// <summary>
	/// Angles are measured from +x. Because map y grows downward, a positive angle means moving
	/// down. Clear sectors have 10° gaps around the diagonals, and a zero vector keeps the current
	/// facing.
	/// </summary>
	public void SetFacing(Vector2 dir, bool walking) {
		int newFacing = facing;
		if(dir.magnitude > 0) {
			float ang = Vector2.SignedAngle(Vector2.right, dir);
			if(ang > -40 && ang < 40) {
				newFacing = 2;
			} else if(ang > 50 && ang < 130) {
				newFacing = 1;
			} else if(ang > 140 || ang < -140) {
				newFacing = 0;
			} else if(ang > -130 && ang < -50) {
				newFacing = 3;
			} else if((ang >= 30 && ang <= 60)) {
				if(facing == 0 || facing == 3)
					newFacing = ang>45 ? 1 : 2;
			} else if((ang >= 120 && ang <= 150)) {
				if(facing == 3 || facing == 2)
					newFacing = ang>135 ? 0 : 1;
			} else if((ang >= -60 && ang <= -30)) {
				if(facing == 0 || facing == 1)
					newFacing = ang>-45 ? 2 : 3;
			} else if((ang >= -150 && ang <= -120)) {
				if(facing == 2 || facing == 1)
					newFacing = ang>-135 ? 3 : 0;
			}
		}
		if(!walking) {
			gameObject.GetComponent<SpriteAnimationManager>().SwitchAnimation(idleAnim[newFacing]);
		} else if(facing != newFacing || !isWalking) {
			gameObject.GetComponent<SpriteAnimationManager>().SwitchAnimation(walkAnim[newFacing]);
		}
		facing = newFacing;
		isWalking = walking;
	}

	public bool isWalking;
	public bool isInfested;
	public bool disableCollision;

	protected AudioSource audioSource;

	public virtual void Start() {
		audioSource = gameObject.AddComponent<AudioSource>();
		SpriteAnimationManager spriteAnims = gameObject.GetComponent<SpriteAnimationManager>();
		if(spriteAnims) {
			spriteAnims.SwitchAnimation("Idle");
		}
	}

	/// <summary>
	/// A solid tile or an overlapping character with collision on blocks the spot.
	/// </summary>
	public virtual bool BlockedAt(Vector2 v) {
		Rect rect = HitBoxAt(v);

		// Probes one pixel outside the left and right edges, at the bottom (yMax) and top (yMin)
		// of the box.
		if(
			tileMap.IsSolid(rect.xMax+PIXEL, rect.yMax-PIXEL) ||
			tileMap.IsSolid(rect.xMax+PIXEL, rect.yMin) ||
			tileMap.IsSolid(rect.xMin-PIXEL, rect.yMax-PIXEL) ||
			tileMap.IsSolid(rect.xMin-PIXEL, rect.yMin)
		) {
			return true;
		}

		foreach(LevelAwareBehaviour obj in GameManager.behaviours) {
			CharacterCore other = obj.gameObject.GetComponent<CharacterCore>();
			if(other == null || other == this || other.disableCollision) {
				continue;
			}
			if(other.hitBox.Overlaps(rect)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// `v` is a velocity per second, and the returned value is what remains of it after collisions.
	/// Callers store it as their velocity.
	/// </summary>
	public virtual Vector2 Move(Vector2 v) {
		Vector2 diff = v * Time.deltaTime;
		Vector2 pos = origin + diff;
		Rect rect = hitBox;
		Rect posRect = HitBoxAt(pos);

		if(v.x > 0) {
			if(tileMap.IsSolid(posRect.xMax + PIXEL, rect.yMax - PIXEL) || tileMap.IsSolid(posRect.xMax + PIXEL, rect.yMin)) {
				// `Mathf.Sign(0)` is 1, so a purely horizontal push into a wall becomes downward
				// motion at the same speed.
				v.y += Mathf.Sign(v.y) * v.x;
				v.x = 0;
				// Puts the right edge one pixel left of the tile boundary. For example, xMax 9.95
				// plus PIXEL gives 10.0125, floored to 10. The edge lands at 9.9375, which puts
				// origin x at 9.6375.
				pos.x = Mathf.Floor(posRect.xMax + PIXEL) - PIXEL - hitBoxSize.x/2;
			}
		} else if(v.x < 0) {
			if(tileMap.IsSolid(posRect.xMin - PIXEL, rect.yMax - PIXEL) || tileMap.IsSolid(posRect.xMin - PIXEL, rect.yMin)) {
				v.y -= Mathf.Sign(v.y) * v.x;
				v.x = 0;
				pos.x = Mathf.Ceil(posRect.xMin - PIXEL) + PIXEL + hitBoxSize.x/2;
			}
		}
		if(v.y > 0) {
			if(tileMap.IsSolid(rect.xMin, posRect.yMax + PIXEL) || tileMap.IsSolid(rect.xMax, posRect.yMax + PIXEL)) {
				v.x += Mathf.Sign(v.x) * v.y;
				// Moving down, the origin is the bottom edge, so it snaps to the whole-tile line.
				pos.y = Mathf.Floor(pos.y + PIXEL);
				v.y = 0;
			}
		} else if(v.y < 0) {
			if(tileMap.IsSolid(rect.xMin, posRect.yMin - PIXEL) || tileMap.IsSolid(rect.xMax, posRect.yMin - PIXEL)) {
				v.x -= Mathf.Sign(v.x) * v.y;
				// Moving up, the top edge is placed one pixel below the tile boundary, and the
				// hitbox height is added back to get the origin.
				pos.y = Mathf.Ceil(pos.y - hitBoxSize.y - PIXEL) + PIXEL + hitBoxSize.y;
				v.y = 0;
			}
		}

		// These characters still stop at tiles but pass through other characters.
		if(disableCollision) {
			origin = pos;
			return v;
		}

		if(v.magnitude > 0) {
			posRect = HitBoxAt(pos);
			foreach(LevelAwareBehaviour obj in GameManager.behaviours) {
				CharacterCore other = obj.gameObject.GetComponent<CharacterCore>();
				if(other == null || other == this || other.disableCollision) {
					continue;
				}
				Rect otherRect = other.hitBox;
				if(!otherRect.Overlaps(posRect)) {
					continue;
				}

				// Penetration depth is measured along the direction of travel. A zero component
				// falls into the negative branch.
				float deltaX = (v.x > 0) ? posRect.xMax - otherRect.xMin : otherRect.xMax - posRect.xMin;
				float deltaY = (v.y > 0) ? posRect.yMax - otherRect.yMin : otherRect.yMax - posRect.yMin;

				// The character is pushed out along the shallower axis, and that velocity
				// component is cleared. For example, deltaX 0.3 and deltaY 0.05 moves y back by
				// 0.05.
				if(deltaX > deltaY) {
					pos.y += (v.y > 0) ? -deltaY : deltaY;
					v.y = 0;
				} else {
					pos.x += (v.x > 0) ? -deltaX : deltaX;
					v.x = 0;
				}

				OnCharacterCollision(other);
				other.OnCharacterCollision(this);

				if(v.x == 0 && v.y == 0) {
					break;
				}
				// The rectangle is rebuilt so the next character is tested against the corrected
				// position.
				posRect = HitBoxAt(pos);
			}
		}

		origin = pos;
		return v;
	}

	public void OnDrawGizmos() {
		Rect rect = hitBox;
		Utility.DrawDebugRect (MapToWorldPoint (rect.min), MapToWorldPoint (hitBox.max));
	}

	public void Kill(bool destroy) {
		// The sound plays through the player's audio source, so it keeps playing after this object
		// may be destroyed.
		PlayerController player = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
		player.audioSource.PlayOneShot(deathSound);
		if(destroy) {
			Destroy(gameObject);
		}
	}

	public virtual void OnCharacterCollision(CharacterCore other) {
		// Both parties must be infectious; only an infested one passes infestation to a healthy
		// one. Both sides of a contact get this call, and each infests itself.
		if(other.isInfectious && other.isInfested && !isInfested && isInfectious) {
			InfestationManager.Infest(this);
		}
	}

	public bool isInfectious = true;
}
