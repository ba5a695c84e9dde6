using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Opens and closes a panel. Opening activates it, calls onOpening and grows it to full size at
/// aSpeed per second; closing deactivates it.
/// </summary>
public class Visibility : MonoBehaviour
{
    public float aSpeed = 2;
    public UnityEvent onOpening;

    public bool activeSelf
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    public void Open(bool Value)
    {
        if (!Value)
        {
            Close();
            return;
        }

        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);
        onOpening?.Invoke();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * aSpeed);
    }
}
