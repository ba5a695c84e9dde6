using UnityEngine;

public class BGMember : MonoBehaviour
{
    public Sprite[] sprites;
    public SpriteRenderer spriteRenderer;

    public void Select()
    {
        // The integer overload of Random.Range excludes its maximum, so any index from 0 to
        // Length-1 can be chosen.
        spriteRenderer.sprite = sprites[Random.Range(0, sprites.Length)];
    }
}
