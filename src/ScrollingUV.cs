using UnityEngine;

/// <summary>
/// Scrolls the texture of this object's material by scrollSpeed (UV units per second), for
/// conveyor floors and portal swirls.
/// </summary>
public class ScrollingUV : MonoBehaviour
{
    public Vector2 scrollSpeed;
    public string textureName = "_MainTex";

    private Material material;
    private Vector2 offset;

    private void Awake()
    {
        material = GetComponent<Renderer>().material;
    }

    private void Update()
    {
        offset += scrollSpeed * Time.deltaTime;
        offset = new Vector2(Mathf.Repeat(offset.x, 1f), Mathf.Repeat(offset.y, 1f));
        material.SetTextureOffset(textureName, offset);
    }
}
