/*
 * Caches the child BGMember components on Awake for later sprite rerolls.
 */
using UnityEngine;

public class BG : MonoBehaviour
{
    public BGMember[] BGMembers;

    private void Awake()
    {
        BGMembers = GetComponentsInChildren<BGMember>();
    }
}
