/*
 * Draws this object's world position and Euler rotation, with two decimals each, as large
 * rich-text labels stacked in the immediate-mode GUI.
 */
using UnityEngine;

public class Transinfo : MonoBehaviour {

	void OnGUI(){
		GUILayout.BeginVertical();
			GUILayout.Label(string.Format("<size=35>Position :{0:F2},{1:F2},{2:F2}</size>", transform.transform.position.x, transform.transform.position.y, transform.transform.position.z));
			GUILayout.Label(string.Format("<size=35>Rotation :{0:F2},{1:F2},{2:F2}</size>", transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z));
		GUILayout.EndVertical();
	}
}
