/*
 * Animates a Text toward an integer target. Setting text stores the target and starts counting,
 * and FixedUpdate moves the shown number one step at a time, about 10·√gap steps per physics tick,
 * until it matches. AdditionalString is a suffix removed before parsing and added back after each
 * step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DynamicIntText : MonoBehaviour
{
    /// <summary>
    /// Write-only; it sets the target to count toward, not the text shown right away.
    /// </summary>
    public int text
    {
        set
        {
            _targetInt = value;
            this.counting = true;
        }
    }

    private void OnEnable()
    {
        if (this.ResetOnEnable)
        {
            // Resets the display to zero on enable, so the count replays from 0 toward the target.
            this._text.text = "0" + this.AdditionalString;
        }
    }

    private void Awake()
    {
        // Counting starts on from Awake, so the first FixedUpdate moves the display to _targetInt,
        // which stays 0 until text is set.
        this.counting = true;
    }

    private void FixedUpdate()
    {
        if (this.counting)
        {
            string text = this._text.text;
            if (!string.IsNullOrEmpty(this.AdditionalString))
            {
                text = this._text.text.Replace(AdditionalString, "");
            }
            // The text without its suffix must parse as an int, or int.Parse throws.
            int gap = Mathf.Abs(int.Parse(text) - _targetInt);
            // Steps per tick grow with the square root of the gap. A gap of 100 allows 100 steps
            // and finishes in one tick; a gap of 10000 allows 1000, leaving 9000 for later ticks.
            for (int i = 0; i < Mathf.Sqrt(gap) * 10f; i++)
            {
                text = this._text.text;
                if (!string.IsNullOrEmpty(this.AdditionalString))
                {
                    text = this._text.text.Replace(AdditionalString, "");
                }
                int shown = int.Parse(text);
                int diff = _targetInt - shown;
                if (Mathf.Abs(diff) > 0)
                {
                    shown += ((diff > 0) ? 1 : -1);
                    this._text.text = shown + this.AdditionalString;
                }
                else
                {
                    // Stops once the shown value equals the target.
                    this.counting = false;
                    return;
                }
            }
        }
    }

    [SerializeField]
    private Text _text;
    private int _targetInt;
    public bool ResetOnEnable;
    public string AdditionalString;
    private bool counting;
}
