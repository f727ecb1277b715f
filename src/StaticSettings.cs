using UnityEngine;

public class StaticSettings : MonoBehaviour {

	public static StaticSettings settings;

	public bool useVRMode;

	// The first one is kept across scene loads, so the lobby reads the mode that the intro set.
	void Awake () {
		if (settings == null) {
			settings = this;
			DontDestroyOnLoad(gameObject);
		}
	}
}
