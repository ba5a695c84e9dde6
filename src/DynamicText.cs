/*
 * Typewriter effect: Set starts a coroutine that writes txt into the Text one more character every
 * 0.05 seconds. Calling Set again during a run starts a second coroutine alongside the first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicText : MonoBehaviour
{
    public Text text;

    public void Set(string txt)
    {
        StartCoroutine(Loop(txt));
    }

    private System.Collections.IEnumerator Loop(string txt)
    {
        string str = "";
        for (var i = 0; i < txt.Length; i++)
        {
            str += txt[i];
            text.text = str;
            yield return new WaitForSeconds(0.05f);
        }
    }
}
