/*
 * Wires the Button on this object so each click instantiates the layout element prefab and pushes
 * it into the ScrollSnap found under the parent Canvas.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AddElement : MonoBehaviour
{
    [SerializeField]

    private LayoutElement layoutElementPrefab;

    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            GetComponentInParent<Canvas>().GetComponentInChildren<ScrollSnap>().PushLayoutElement(Instantiate(layoutElementPrefab));
        });
    }
}
