/*
 * Holds one map page's spawn points, plus page spacing and slide duration.
 */
using UnityEngine;

public class PuzzlePageParent : MonoBehaviour
{
    public const float PUZZLE_PAGE_OFFSET = 800f;
    public const float PAGE_SHIFT_TIME = 1f;

    public PuzzleSpawnPoint[] PuzzleSpawnPoints { get; set; }
    public UITexture Background { get; set; }
}
