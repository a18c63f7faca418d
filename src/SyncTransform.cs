/*
 * Copies a target's world position and rotation onto this object every frame, each one switchable
 * on its own.
 */
using UnityEngine;

public class SyncTransform : MonoBehaviour
{
	public bool syncPosition = true;
   	public bool syncRotation = true;
	public Transform target;

	// Update is called once per frame
	void Update () {
		if(syncPosition)
			transform.position = target.position;
		if(syncRotation)
			transform.rotation = target.rotation;
	}
}
