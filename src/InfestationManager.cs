/*
 * Keeps shared static rosters of all, clean and infested characters. At level start it clears
 * them, adds the player first, spawns 100 random NPC prefabs on non-solid tiles and tries to
 * infest 20 of them. Infest and Purge keep isInfested and the clean and infested rosters in step.
 * Purge calls EndGame once no infested character remains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfestationManager : LevelAwareBehaviour
{
    public static InfestationManager instance = null;
    public ParticleSystem infestationEffect;

    public static List<CharacterCore> allChars = new List<CharacterCore>();
    public static List<CharacterCore> cleanChars = new List<CharacterCore>();
    public static List<CharacterCore> infestedChars = new List<CharacterCore>();

    public List<GameObject> npcPrefabs = new List<GameObject>();

    void Awake()
    {
        // Infest is static and reaches the effect prefab through this field, so Awake must run
        // before any infestation.
        instance = this;
    }

    public override void OnLevelStart()
    {
        TileMap tileMap = GameObject.Find("Map").GetComponent<TileMap>();
        System.Random rnd = new System.Random();
        
        InfestationManager.allChars.Clear();
        InfestationManager.cleanChars.Clear();
        InfestationManager.infestedChars.Clear();

        CharacterCore player = GameObject.FindWithTag("Player").GetComponent<CharacterCore>();
        InfestationManager.allChars.Add(player);
        InfestationManager.cleanChars.Add(player);

        for (int i = 0; i < 100; i++)
        {
            var go = Instantiate(this.npcPrefabs[rnd.Next(npcPrefabs.Count)]);
            var character = go.GetComponent<CharacterCore>();
            InfestationManager.allChars.Add(character);
            InfestationManager.cleanChars.Add(character);
            
            // Initialize position
            float y;
            do
            {
                // Rows map to negative world y: a draw of 3 gives y = -2.5, the row centre, and
                // IsSolid is then asked about row 2.5 with the sign flipped back.
                y = -rnd.Next(TileMap.MAP_HEIGHT) + .5f;
                go.transform.position = new Vector3(rnd.Next(TileMap.MAP_WIDTH) + .5f, y, y / 100000);
            } while (tileMap.IsSolid(go.transform.position.x, -go.transform.position.y));
        }

        // Infest characters
        for (int i = 0; i < 20; i++)
        {
            
            // Next(Count - 1) + 1 yields 1 to Count - 1, skipping the player at index 0. Index 0
            // stays the player because infested NPCs are removed from later positions. Infest
            // skips non-infectious characters, so fewer than 20 may end up infested.
            int index = rnd.Next(InfestationManager.cleanChars.Count - 1) + 1; // Player is always at 0
            var character = InfestationManager.cleanChars[index];
            
            Infest(character);
        }
    }

    public static void Infest(CharacterCore character)
    {
        if (character.isInfested || !character.isInfectious) return;
        InfestationManager.cleanChars.Remove(character);
        InfestationManager.infestedChars.Add(character);
        Instantiate(InfestationManager.instance.infestationEffect.gameObject, character.gameObject.transform);
        character.isInfested = true;
        var playerController = character.GetComponent<PlayerController>();
        if (playerController != null)
            playerController.PlayHurtSound();
    }

    public static void Purge(CharacterCore character)
    {
        // Purging a clean character does nothing, so neither the rosters nor the end-of-game check
        // change.
        if (!character.isInfested) return;
        InfestationManager.infestedChars.Remove(character);
        InfestationManager.cleanChars.Add(character);
        // Removes the object of the first ParticleSystem found among the children, taken to be the
        // effect added by Infest.
        Destroy(character.GetComponentInChildren<ParticleSystem>().gameObject);
        character.isInfested = false;
        if (InfestationManager.infestedChars.Count == 0)
        {
            GameManager.instance.EndGame();
        }
    }
}
