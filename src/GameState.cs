/*
 * Lists the screens and play phases a game can be in.
 */
using UnityEngine;

public enum GameState
{
    Title,
    Options,
    LevelLoad,
    Spawning,
    Playing,
    Dead,
    LevelComplete,
    Paused,
    GameOver
}
