/*
 * Resets each Button under this object whenever it is enabled, giving it a green tint, unit scale
 * and its animator's Normal state, so no leftover highlight carries over.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeselectButtons : MonoBehaviour {

	void OnEnable () {
		Button[] buttons = GetComponentsInChildren<Button>();
		
		for ( int i = 0; i < buttons.Length; i++) {

			Image image = buttons[i].GetComponent<Image>();
			image.color = Color.green;

			RectTransform rt = buttons[i].GetComponent<RectTransform>();
			rt.localScale = Vector3.one;

			Animator anim = buttons[i].GetComponent<Animator>();
			anim.Play ("Normal");
		
		}
	}
	
}
