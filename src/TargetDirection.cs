/*
 * Each frame, rotates this object so its forward axis points away from the target.
 */
using UnityEngine;

public class TargetDirection : MonoBehaviour {


    public Transform target;

    void Start () {
		
	}
	
	void Update () {
        Vector3 distance = this.transform.position - target.position;
        this.transform.rotation = Quaternion.LookRotation(distance);
    }
}
