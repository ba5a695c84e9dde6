/*
 * Keeps this object above its target by offset, after all Update calls.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour {

	public Transform target;
	public float offset = 0.2f;

	void Start () {
		
	}
	
	void LateUpdate () {
		transform.position = target.position + Vector3.up * offset;
	}
}
