/*
 * Runs the launch screen: it shows the version, opens external pages from its buttons and starts
 * the viewer either when a mode is chosen or two seconds after the launch dialog is dismissed.
 * Load fades in a loading image, switches to landscape, stores the chosen mode in the shared
 * StaticSettings object and loads the lobby scene. Escape quits the application.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class IntroViewController : MonoBehaviour {

	public StaticSettings settings;

	public Image loadingBackground;
	public GameObject viewerScreen;

	public Text versionLabel;

	bool isLoading;


	public Button dismissLaunchDialogButton;
	public Text getTheAppCaption;

	public void StartVRViewer (bool vrMode) {

		// isLoading blocks a second Load while one is fading or loading.
		if ( !isLoading ) {
			StartCoroutine(Load(vrMode));
		}

	}

	public void Start() {
		versionLabel.text = string.Format("v{0}", CurrentBundleVersion.version);

        settings = StaticSettings.settings;

		getTheAppCaption.text = "Would you like to download\nthe Sunrise Stays® app from\nthe Google Play Store?";

	}

	public void OnStartLoadingSequence() {

		dismissLaunchDialogButton.enabled = false;
		// Starts VR mode after two seconds unless Load begins first; the CancelInvoke in Load
		// drops this pending call.
		Invoke ("LoadInVRMode", 2.0f);

	}

	void LoadInVRMode() {
		StartVRViewer(true);
	}



	IEnumerator Load (bool vrMode) {



		CancelInvoke();
		isLoading = true;

		// Despite the name, this is the fade length in seconds: alpha rises with timer from 0 to 1
		// over 0.35 s.
		float speed = 0.35f;
		float timer = 0;

		loadingBackground.gameObject.SetActive (true);
		CanvasRenderer imR = loadingBackground.GetComponent<CanvasRenderer>();

		while (timer <= 1.0f) {

			timer += Time.deltaTime / speed;
			imR.SetAlpha (timer);
			yield return null;

		}

		Screen.orientation = ScreenOrientation.LandscapeLeft;

		// The lobby scene reads useVRMode from this shared settings object to decide how to start.
		settings.useVRMode = vrMode;
		
		yield return new WaitForSeconds(0);



		SceneManager.LoadScene ("LobbyTest");

		yield return new WaitForSeconds(0);
		isLoading = false;

	}

	public void OnBookHotelRoom () {
		Application.OpenURL ("https://www.sunrisestays.example");
	}

	public void OnMoreInformation () {
		Application.OpenURL ("https://www.sunrisestays.example");
	}


	public void OnGetTheApp () {
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.sunrisestays.android");
	}

	void Update () {
		// On Android the back key is reported as Escape.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Application.Quit();
		}
	}

}
