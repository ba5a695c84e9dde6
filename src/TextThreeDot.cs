using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading label: up to three dots follow its text, one more every 0.3 s, each time it is shown.
/// </summary>
public class TextThreeDot : MonoBehaviour
{
    [SerializeField]
    private Text text;
    private string label;
    private int dots;

    private void OnEnable()
    {
        // Hiding stops the dots wherever they were, so the label is read back without them.
        label = text.text.TrimEnd('.');
        StartCoroutine(Dots());
    }

    private System.Collections.IEnumerator Dots()
    {
        while (true)
        {
            dots = (dots + 1) % 4;
            text.text = label + new string('.', dots);
            yield return new WaitForSeconds(0.3f);
        }
    }
}
