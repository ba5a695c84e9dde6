/*
 * Keeps three background copies side by side around a target, so the backdrop seems endless. Start
 * clones the prefab twice and places the three copies at x = -Distance, 0 and +Distance. Update
 * watches how far the target is from the middle copy. Past Distance, it rotates the list,
 * re-places all three copies around the target and rerolls the sprites of the new right-hand copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class BGGenerator : MonoBehaviour
{
    public float Distance = 8.2f;
    public Transform Target;
    public BG background;
    public List<BG> backgrounds;
    private float yOffset;

    private void Start()
    {
        // The scene's own background becomes index 0, and the two clones are parented under this
        // transform.
        backgrounds.Add(background);

        for (int i = 0; i < 2; i++)
        {
            BG bj = Instantiate(background, transform);

            backgrounds.Add(bj);
        }

        yOffset = transform.position.y;

        for (int i = 0; i < 3; i++)
        {
            backgrounds[i].transform.position = new Vector3(Distance * (i - 1), yOffset);
        }
    }

    private void Update()
    {
        // Example: with Distance 8.2, a target at x 8.3 and the middle copy at 0, the gap of 8.3
        // exceeds 8.2, so the copies are recentred to 0.1, 8.3 and 16.5.
        if (Mathf.Abs(Target.position.x - backgrounds[1].transform.position.x) > Distance)
        {
            List<BG> newBackgrounds = new List<BG>();

            newBackgrounds.Add(backgrounds[1]);
            newBackgrounds.Add(backgrounds[2]);
            newBackgrounds.Add(backgrounds[0]);
            backgrounds = newBackgrounds;


            for (int i = 0; i < 3; i++)
            {
                backgrounds[i].transform.position = new Vector3(Target.position.x, yOffset) + new Vector3(Distance * (i - 1), 0);
                if (i == 2)
                {
                    foreach (BGMember member in backgrounds[2].BGMembers)
                    {
                        member.Select();
                    }
                }
            }
        }
    }
}
