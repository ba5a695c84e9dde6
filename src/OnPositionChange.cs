/*
 * Fires onPosChange once, after a mouse press has ended and this object has since moved more than
 * Offset from where it stood at the press, then disables itself.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPositionChange : MonoBehaviour
{
    public UnityEvent onPosChange;
    public float Offset = 1f;
    private Vector3 position;
    /// <summary>
    /// Never reset to false, so after the first press every frame with the button up compares
    /// against that first recorded position.
    /// </summary>
    bool IsTouched = false;

    void Update()
    {
        if (IsTouched == false)
        {
            if (Input.GetMouseButtonDown(0))
            {
                position = transform.position;
                IsTouched = true;
            }
        }
        else
        {
            // The distance is only tested while the button is up, so dragging past Offset fires
            // nothing until release; e.g. with Offset 1, a 1.5 unit move fires on the first frame
            // after release.
            if (!Input.GetMouseButton(0))
            {
                if (Vector3.Distance(position, transform.position) > Offset)
                {
                    onPosChange?.Invoke();
                    // Disabling the component stops Update, so the event fires at most once until
                    // something re-enables it.
                    enabled = false;

                }
            }
        }
    }
}
