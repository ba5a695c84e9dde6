/*
 * Wires the Button on this object so each click pops a layout element from the ScrollSnap found
 * under the parent Canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RemoveElement : MonoBehaviour
{
    [SerializeField]

    private LayoutElement layoutElementPrefab;

    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            GetComponentInParent<Canvas>().GetComponentInChildren<ScrollSnap>().PopLayoutElement();
        });
    }
}
