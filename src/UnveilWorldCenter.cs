using UnityEngine;

public class UnveilWorldCenter : MonoBehaviour
{
	 public Camera arcamera;
	 
	 Quaternion rotFix = new Quaternion(0f,0f,1f,0f);
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// Only rotation follows the camera; position stays where it is.
		transform.rotation = arcamera.transform.rotation;
		
	}
}
