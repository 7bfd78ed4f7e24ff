/*
 * Steers enemies each frame and applies bullet damage. A healthy enemy flees the nearest infested
 * character within 7 units. An infested one chases the nearest healthy character or the player and
 * keeps away from infested neighbours. With no target, a short random step may be taken. The
 * chosen direction is smoothed into `velocity`, capped at `speed * speedFactor`, and passed to
 * `Move` and `SetFacing`. `speedFactor` works as a temporary multiplier that returns to 1 once
 * `speedTime` runs out.
 */
using UnityEngine;

public class EnemyCore : CharacterCore {
	public int minLevel = 1;
	public int maxLevel = -1;
	public int health = 1;
	public int pointValue = 100;

	public Vector2 velocity = Vector2.zero;

	public float speedFactor = 1;
	/// <summary>
	/// Seconds left before `speedFactor` reverts to 1.
	/// </summary>
	public float speedTime;

	private Vector2 stepDirection = Vector2.zero;
	private float walkTime;
	private float takeStep;

	/// <summary>
	/// Each bullet hit destroys the bullet and removes one health. At zero or below, the enemy is
	/// killed and `pointValue` is added to the score.
	/// </summary>
	public virtual void OnCollisionEnter2D(Collision2D coll) {
		if(coll.gameObject.tag == "Bullet") {
			Destroy(coll.gameObject);
			health -= 1;
			if(health <= 0) {
				Kill(true);
				GameManager.score += pointValue;
			}
		}
	}

	private void Update() {
		if(speedTime > 0) {
			speedTime -= Time.deltaTime;
		} else if(speedTime <= 0) {
			speedFactor = 1;
		}

		Vector2 playerDirection = Vector2.zero;
		Vector2 seekDirection = Vector2.zero;
		if(isInfested) {
			GameObject objPlayer = GameObject.FindWithTag("Player");
			PlayerController player = objPlayer != null ? objPlayer.GetComponent<PlayerController>() : null;
			if(player != null && GameManager.health > 0) {
				playerDirection = player.transform.position - transform.position;
				// An infested player is ignored beyond 3 units. Closer than that, the enemy backs
				// away at 0.2 speed for 0.1 s.
				if(player.isInfested) {
					if(playerDirection.magnitude > 3) {
						playerDirection = Vector2.positiveInfinity;
					} else {
						playerDirection *= -1;
						speedTime = 0.1f;
						speedFactor = 0.2f;
					}
				}
			} else {
				playerDirection = Vector2.positiveInfinity;
			}

			// The player counts as a target only within 15 units. Infested characters closer than
			// 1.5 add to a repulsion sum, and any closer healthy character within 6 replaces the
			// target.
			Vector2 closestSafe = playerDirection.magnitude < 15 ? playerDirection : Vector2.positiveInfinity;
			Vector2 avgDirection = Vector2.zero;
			foreach(LevelAwareBehaviour obj in GameManager.behaviours) {
				CharacterCore cha = obj.GetComponent<CharacterCore>();
				if(cha == null) {
					continue;
				}
				Vector2 dir = cha.transform.position - transform.position;
				if(cha.isInfested) {
					if(dir.magnitude < 1.5) {
						avgDirection += dir;
					}
				} else if(dir.magnitude < closestSafe.magnitude && dir.magnitude < 6) {
					closestSafe = dir;
				}
			}
			if(closestSafe.magnitude < 15) {
				// Combines a unit vector toward the target with half a unit away from nearby
				// infested characters.
				seekDirection = closestSafe.normalized - avgDirection.normalized * 0.5f;
			}
		} else {
			Vector2 closestInfested = Vector2.positiveInfinity;
			foreach(CharacterCore infested in InfestationManager.infestedChars) {
				Vector2 dir = infested.transform.position - transform.position;
				if(dir.magnitude < closestInfested.magnitude) {
					closestInfested = dir;
				}
			}
			// Healthy enemies flee at 0.7 speed for 0.5 s.
			if(closestInfested.magnitude < 7) {
				seekDirection = -closestInfested;
				speedTime = 0.5f;
				speedFactor = 0.7f;
			}
		}

		if(seekDirection != Vector2.zero) {
			takeStep = 0;
		} else if(velocity == Vector2.zero && (isInfested || Random.value < 0.01f)) {
			takeStep = 2;
			TileMap map = GameObject.FindWithTag("Map").GetComponent<TileMap>();
			int i = 10;
			do {
				float v = Random.value;
				if(v < 0.25f) {
					stepDirection = Vector2.left;
				} else if(v < 0.5f) {
					stepDirection = Vector2.down;
				} else if(v < 0.75f) {
					stepDirection = Vector2.right;
				} else {
					stepDirection = Vector2.up;
				}
				i -= 1;
				if(i <= 0) {
					break;
				}
			} while(map.IsSolid (transform.position.x + stepDirection.x, -transform.position.y - stepDirection.y));
		}

		if(takeStep > 0) {
			takeStep -= Time.deltaTime;
			seekDirection = stepDirection;
			speedFactor = 0.2f;
			speedTime = 0.1f;
		}

		// Directions were taken from world transforms, so y is flipped into map coordinates.
		seekDirection.y *= -1;

		// Within 90° of the current velocity, the velocity rotates toward the target at up to 4π
		// rad/s. Otherwise it moves straight toward the target, or toward zero, at four times the
		// rate.
		if(Vector2.Angle(seekDirection, velocity) < 90) {
			seekDirection = Vector3.RotateTowards(velocity, seekDirection.normalized * speed * speedFactor, 4 * Mathf.PI * Time.deltaTime, 2f*speed*speedFactor*Time.deltaTime);
		} else if(seekDirection.magnitude > 0.05f) {
			seekDirection = Vector2.MoveTowards(velocity, seekDirection.normalized * speed * speedFactor, 8f*speed*speedFactor*Time.deltaTime);
		} else {
			seekDirection = Vector2.MoveTowards(velocity, Vector2.zero, 8f*speed*speedFactor*Time.deltaTime);
		}

		seekDirection = Vector2.ClampMagnitude(seekDirection, speed * speedFactor);
		if(seekDirection != Vector2.zero) {
			seekDirection = Move(seekDirection);
			SetFacing(seekDirection, true);
			// The walk animation is kept for 0.3 s after stopping.
			walkTime = 0.3f;
		} else if(walkTime > 0) {
			walkTime -= Time.deltaTime;
			SetFacing(Vector2.zero, true);
		} else {
			SetFacing(Vector2.zero, false);
		}

		velocity = seekDirection;
	}

	public override void OnCharacterCollision(CharacterCore other) {
		// The state is captured before the base call because that call may infest this enemy. A
		// newly infested enemy gets 1.5 speed for 1 s.
		bool wasInfested = isInfested;
		if(wasInfested && !other.isInfested) {
			speedTime = 0.5f;
			speedFactor = 0.7f;
		}
		base.OnCharacterCollision(other);
		if(!wasInfested && isInfested) {
			speedTime = 1;
			speedFactor = 1.5f;
		}
	}
}
