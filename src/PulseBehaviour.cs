/*
 * Grows an expanding pulse that purges every infested character inside its radius. It scores each
 * non-player with a rising combo and leaves a Hazard below each purged character. It destroys
 * itself and its material once its age passes 1.4 seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class PulseBehaviour : MonoBehaviour
{
    public PointText pointsPrefab;
    public Hazard hazardPrefab;

    /// <summary>
    /// Starting below zero delays the pulse by a quarter second before it draws or grows.
    /// </summary>
    float age = -0.25f;

    Material material;

    int combo;

	// Use this for initialization
	void Start ()
    {
        transform.localScale = Vector3.zero;
        material = gameObject.GetComponent<MeshRenderer>().material;
	}
	
	// Update is called once per frame
	void Update ()
    {
        age += Time.deltaTime;
        if (age < 0) return;

        material.color = new Color(1, 1, 1, Mathf.Clamp(age / 1.5f, 0, 1));
        float g = Mathf.Clamp(age / 4f, 0, 1);
        material.SetColor("_EmissionColor", new Color(0f, 0.75f * g, 0.75f * g));

        Vector3 newScale;
        // Scale grows linearly until its length reaches 1, about 0.577 per axis. After that it is
        // multiplied by 1 + 5·deltaTime each frame, about 1.08 at 60 fps.
        if (transform.localScale.magnitude < 1)
        {
            newScale = transform.localScale + (Vector3.one * Time.deltaTime);
        }
        else
        {
            newScale = transform.localScale * (1 + (Time.deltaTime * 5.0f));
        }
        transform.localScale = newScale;

        float radius = newScale.x / 2;
        // Hits are collected first because Purge removes from infestedChars, and changing a list
        // while a foreach runs over it throws.
        List<CharacterCore> purgedChars = new List<CharacterCore>();
        foreach (CharacterCore character in InfestationManager.infestedChars)
        {

            // Is the character within the radius?
            Vector2 distance = character.transform.position - this.transform.position;
            if (distance.magnitude < radius)
            {
                purgedChars.Add(character);
            }
        }

        foreach (CharacterCore purged in purgedChars)
        {
            if (!purged.tag.Equals("Player"))
            {
                // Each non-player purge scores 10 more than the last: 10, 20, 30, so three purges
                // add 60.
                this.combo += 10;
                GameManager.score += this.combo;
                PointText pt = Instantiate<PointText>(this.pointsPrefab, purged.transform);
                pt.Text = string.Empty + this.combo;
            }


            InfestationManager.Purge(purged);
            Vector2 blastLoc = (Vector2)(purged.transform.position) - new Vector2(0, .5f);
            Hazard hazard = Instantiate<Hazard>(this.hazardPrefab, blastLoc, Quaternion.identity);
            hazard.trajectory = (blastLoc- (Vector2)this.transform.position).normalized * 4.0f;
            hazard.trajectory.y *= -1;
            hazard.source = purged;
        }
        if (age > 1.4f)
        {
            // Reading renderer.material made a per-object copy, which is destroyed along with the
            // pulse.
            Destroy(material);
            Destroy(this.gameObject);
        }
    }
}
