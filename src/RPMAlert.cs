/*
 * Shows one of four sprites as the rpm of the car at index 1 nears its red line, and hides the
 * image outside those bands.
 */
using UnityEngine;

using UnityEngine.UI;

public class RPMAlert : MonoBehaviour
{
    public Sprite[] points;

    /// <summary>
    /// Bands are offsets from RedLine - 2500; with a red line of 7000 they cover 5000–6000,
    /// 6000–6750, 6750–7250 and 7250–9500 rpm.
    /// </summary>
    Vector2[] limits = new Vector2[]
    {
        new Vector2(500,1500), new Vector2(1500,2250), new Vector2(2250,2750), new Vector2(2750,5000)
    };
    [SerializeField] Image pointImage;
    // Update is called once per frame
    void Update()
    {
        float rpm = Manager.Instance.Cars[1].rpm;
        float rpmLimit = Manager.Instance.Cars[1].CData.RedLine;
        for (int i =0; i< 4; i++)
        {
            // Both bounds are strict, so an rpm exactly on a band edge matches neither neighbour
            // and hides the image.
            if (rpm > rpmLimit - 2500 + limits[i].x && rpm < rpmLimit - 2500 + limits[i].y)
            {
                if (!pointImage.enabled)
                    pointImage.enabled = true;
                pointImage.sprite = points[i];
                return;
            }
        }
        pointImage.enabled = false;
    }
}
