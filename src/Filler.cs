using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar filled from 0 to 1 through the Image on the same object.
/// </summary>
public class Filler : MonoBehaviour
{
    public float fillAmount
    {
        get
        {
            return GetComponent<Image>().fillAmount;
        }
        set
        {
            GetComponent<Image>().fillAmount = value;
        }
    }
}
