/*
 * Hides a placeholder, spawns a random chunk from the level manager's list as a child, then
 * rotates this object in steps of 90 degrees.
 */
using System;
using UnityEngine;

public class LevelRandomChunk : MonoBehaviour
{
    public enum ChunkRotation { None, BottomLeft, TopLeft, TopRight, BottomRight }
    public GameObject placeholder;
    public ChunkRotation chunkRotation;

    void Start()
    {
        placeholder.SetActive(false);

        // The chunk is parented to this object, so the rotation below turns the chunk too.
        Instantiate(Singleton<LevelManager>.Instance.levelChunks[UnityEngine.Random.Range(0, Singleton<LevelManager>.Instance.levelChunks.Length)], transform.position, transform.rotation, transform);

        float degs = 0;
        switch(chunkRotation)
        {
            case ChunkRotation.None:
                // Range(0, 4) returns 0 to 3, giving -90 times that: 0, -90, -180 or -270 degrees.
                degs = -90f * UnityEngine.Random.Range(0, 4);
                break;
            case ChunkRotation.BottomLeft:
                degs = 0;
                break;
            case ChunkRotation.TopLeft:
                degs = -90f;
                break;
            case ChunkRotation.TopRight:
                degs = -180f;
                break;
            case ChunkRotation.BottomRight:
                degs = -270f;
                break;
        }
        transform.Rotate(new Vector3(0, 0, degs));
    }
}
