using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading label: up to three dots follow its text, one more every 0.3 s.
/// </summary>
public class TextThreeDot : MonoBehaviour
{
    [SerializeField]
    private Text text;
    private string label;
    private int dots;

    private System.Collections.IEnumerator Start()
    {
        label = text.text.TrimEnd('.');
        while (true)
        {
            dots = (dots + 1) % 4;
            text.text = label + new string('.', dots);
            yield return new WaitForSeconds(0.3f);
        }
    }
}
