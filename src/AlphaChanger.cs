/*
 * Applies one alpha to every material color on this object's and its children's renderers, and
 * applies it again whenever the alpha field changes.
 */
using UnityEngine;

public class AlphaChanger : MonoBehaviour
{
	
	Renderer[] render;
	
	public float alpha = 1f;
	float curalpha = 1f;
	
	void Start () {
		render = GetComponentsInChildren<Renderer>();
		SetAlpha(alpha);
	}
	
	public void SetAlpha(float alpha){
		foreach(Renderer re in render){
			foreach(Material m in re.materials){
				Color col = m.color;
				col.a = alpha;
				m.color = col;
			}
		}
		curalpha = alpha;
		this.alpha = alpha;
	}
	
	private void Update() {
		if(alpha!=curalpha){
			SetAlpha(alpha);
		}
	}
}
