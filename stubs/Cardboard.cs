// Stand-in for the Cardboard SDK, which can't run here: the viewer raises its trigger on a screen
// tap and its back button on the back key; the host turns the head as the gyroscope would.
using System;
using UnityEngine;

public class Cardboard : MonoBehaviour {

	public event Action OnTrigger;
	public event Action OnBackButton;

	void Update () {
		if (Input.GetMouseButtonDown(0) && OnTrigger != null) OnTrigger();
		if (Input.GetKeyDown(KeyCode.Escape) && OnBackButton != null) OnBackButton();
	}
}

public class CardboardHead : MonoBehaviour { }
