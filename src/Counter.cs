/*
 * Runs a start countdown on a Text: each second it lowers _tTime, plays the horn and the "Boing"
 * animation while showing _tTime-1. With one second left it shows "GO!" and raises counterFinish,
 * then hides itself through Visibility on the next tick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Counter : MonoBehaviour
{
    public Text counterText;

    [HideInInspector]
    public int _tTime = -1;

    public UnityEvent counterFinish;
    public Animator animator;
    public AudioSource horn;
    /// <summary>
    /// The first tick runs with no delay on the given MonoBehaviour; later ticks run on this
    /// component. For example, seconds = 4 shows "2", "1", then "GO!", one second apart.
    /// </summary>
    public void SetCounter(int seconds, MonoBehaviour coroutine)
    {
        _tTime = seconds;
        coroutine.StartCoroutine(UpdateText(0));
    }

    private System.Collections.IEnumerator UpdateText(float f = 1.0f)
    {
        yield return new WaitForSeconds(f);
        _tTime--;
        if (_tTime <= 0)
        {
            GetComponent<Visibility>().Open(false);
        }
        else
        {
            if(_tTime <= 1)
            {
                counterText.text = "GO!";
                if(animator != null)
                    animator.Play("Boing");
                // Setting -1 sends the next tick into the hide branch.
                _tTime = -1;
                counterFinish?.Invoke();
                StartCoroutine(UpdateText());
            }
            else
            {
                counterText.text = (_tTime-1).ToString();
                horn.volume = SoundManager.CurrentSoundVolume;
                horn.Play();
                if (animator != null)
                    animator.Play("Boing");
                StartCoroutine(UpdateText());
            }
        }
    }
}
