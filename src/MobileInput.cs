/*
 * Turns the first finger's vertical drag into a single swipe event. Update records where the touch
 * began. Once the finger has moved more than offset pixels up or down, it invokes OnSwipe with 1
 * or -1. It then ignores touches until every finger is lifted.
 */
using UnityEngine;
using System;

public class MobileInput : MonoBehaviour
{
    /// <summary>
    /// Swipe threshold in screen pixels, used for both directions.
    /// </summary>
    double offset = 100;
    Vector3 FirstTouch;
    bool NeedToUp;
    bool IsTouching;
    float TouchTime;
    public Action<int> OnSwipe;
    private void Update()
    {
        if (Input.touchCount > 0)
        {
            if (NeedToUp)
            {
                return;
            }
            Vector3 touch = Input.GetTouch(0).position;
            if (TouchTime > Time.time + .25f)
            {
                IsTouching = false;
            }
            if (!IsTouching)
            {
                IsTouching = true;
                FirstTouch = touch;
                TouchTime = Time.time;
            }
            float dif = touch.y - FirstTouch.y;
            if (Mathf.Abs(dif) > offset)
            {
                // Latches so that one drag fires OnSwipe at most once; it is cleared only when
                // touchCount drops to zero.
                NeedToUp = true;
            }
            if (dif > offset)
            {
                OnSwipe?.Invoke(1);
            }
            else if (dif < -offset)
            {
                OnSwipe?.Invoke(-1);
            }
        }
        else
        {
            IsTouching = false;
            NeedToUp = false;
        }
    }
}
