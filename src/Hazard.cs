using UnityEngine;

public class Hazard : EnemyCore
{
    public float age;
    private ParticleSystem ps;

    public CharacterCore source;

    public Vector2 trajectory = Vector2.one * 10;

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        ps = gameObject.GetComponent<ParticleSystem>();
        // Counts as infested from spawn, and collision is off while it is thrown.
        isInfested = true;
        disableCollision = true;
    }

    // Update is called once per frame
    void Update()
    {
        var main = ps.main;

        if (GameManager.IsRunning())
        {
            age += Time.deltaTime;
        }
        if (age < 2)
        {
            main.startColor = new Color(age / 2, 0, 0, 1);
        }
        if (age <= 1f)
        {
            // During the first second the throw slows linearly from trajectory to zero; collision
            // only turns on afterwards.
            this.Move(Vector2.Lerp(trajectory, Vector2.zero, age));
        }
        else
        {
            this.disableCollision = false;
        }

        // Particles slow five times faster during the first ten seconds than afterwards.
        float d = age < 10 ? Time.deltaTime * 0.05f : Time.deltaTime * 0.01f;

        var startSpeed = main.startSpeed;
        startSpeed.constant -= d;
        main.startSpeed = startSpeed;

        var velocity = ps.velocityOverLifetime;
        velocity.xMultiplier += 3 * d;
        velocity.yMultiplier += 3 * d;

        var e = ps.emission;
        if (age < 5)
        {
            e.rateOverTime = 10 + (25 * age);
        }
        else
        {
            // Joins the earlier formula at age 5: 10 + 125 = 122.5 + 12.5 = 135.
            e.rateOverTime = 122.5f + (2.5f * age);
        }
        
        var shape = ps.shape;

        var x = (1 - main.startSpeed.constant) * .1f;
        var y = (x + .5f) * 1.01f;
        shape.position = new Vector3(x, y, shape.position.z);
        
        // The hit box follows the emitter offset, so it grows as start speed drops.
        this.hitBoxSize = new Vector2(x * 10.7f, x * 11.77f);

        if (!this.disableCollision)
        { 
            foreach (CharacterCore c in InfestationManager.allChars)
            {
                //  Character was hurt
                if (c.hitBox.Overlaps(this.hitBox))
                {
                    Vector2 push = (c.transform.position - this.transform.position).normalized * (CharacterCore.PIXEL * 0.5f);
                    c.Move(push);

                    // Find a valid destination for the character
                    var o = c.origin;
                    // Shifts left, then down near the left edge, then right along the bottom, until
                    // the origin is clear. If no clear tile is reached, this loop never exits.
                    var right = false;
                    while (c.BlockedAt(new Vector2(o.x, o.y - 0.3f)))
                    {
                        // If the Hazard spawned them where they can't be, send them somewhere valid
                        if (o.x < 2 || right)
                        {
                            o.y++;
                            if (o.y >= TileMap.MAP_HEIGHT - 2)
                            {
                                o.y--;
                                o.x++;
                                right = true;
                            }
                        }
                        else
                        {
                            o.x--;
                        }
                    }
                    c.origin = o;
                }
            }
        }
    }
}
