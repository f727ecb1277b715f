/*
 * Drives the lobby scene's floating panels: an intro countdown, onboarding steps, the lobby menu,
 * a room selector and help. Start decides whether onboarding is shown and hooks the viewer's
 * trigger and back events; Update then waits for landscape orientation or non-VR mode to start the
 * intro, keeps the active panel in front of the gaze and closes the room selector or menu when the
 * user looks away. Panel changes go through TransitionUI and CrossFadeAlpha, guarded by
 * isCrossFading, while menu fades use FadeIn and FadeOut, guarded by isFading. Photo and lobby
 * changes are handed to the PhotoSwitch component on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class LobbyViewController : MonoBehaviour {
	
	public Cardboard cardboard;

	/// <summary>
	/// Taken from the same GameObject in Start; the intro, lobby switching and room selection all
	/// depend on it.
	/// </summary>
	PhotoSwitch photoSwitch;

	public GameObject UI;
	public GameObject lobbyUI;
	public GameObject onboardingStep1;
	public GameObject onboardingStep2;
	public GameObject roomSelector;
	public GameObject helpUI;
	public GameObject welcomeScreen;
	public Text titleLabel;

	/// <summary>
	/// Holds the Text label of the lobby button; FadeBackToLobbyText swaps its words between Switch
	/// To and Return To.
	/// </summary>
	public Text backToLobbyButton;

	public GameObject waitingToBeginInstructions;

	public GameObject menuButtons;
	public GameObject hideMenuButton;
	public Sprite showMenuTexture;
	public Sprite hideMenuTexture;

	public Transform welcomeLogo;
	public Transform logoSpotlight;
	public Transform logoSpotlightTarget;
	public Text welcomeCountdown;
	public Image welcomeCountdownProgress;
	public Text welcomeLoadingText;

	public bool resetSavedPrefs;
	
	/// <summary>
	/// True until the intro starts; while true, Update keeps this object's yaw matched to the
	/// camera.
	/// </summary>
	public bool     waitingToStart;

	public bool isEditorMode;

	public bool showingOnboarding = true;

	bool         wasLandscapeMode;

	bool     showingLobby = true;
	public Image nextLobbyLogo;

	public float      crossFadeDuration = 0.4f;

	public DistributeHotelRoomButtons roomButtonDistribution;

	/// <summary>
	/// Measured once in Start from the scene layout; FaceCamera2 uses them to keep the UI at this
	/// distance and this far below the camera.
	/// </summary>
	float distanceToUI;
	float heightForUI;

	public bool forceToLandscape;

	public bool playIntro = true;


	public void Start () {

		// With resetSavedPrefs set, the key is deleted so the tutorial shows again on this run.
		if (resetSavedPrefs) {
			PlayerPrefs.DeleteKey ( "ShowTutorial" );
		}

		// PlayerPrefs returns an empty string for a missing key, so any value other than NO, a
		// first run included, shows onboarding this once and stores NO for later runs.
		string showTutorial =  PlayerPrefs.GetString("ShowTutorial");

		if ( showTutorial != "NO" ) {
			PlayerPrefs.SetString( "ShowTutorial", "NO" );
			PlayerPrefs.Save();
		}

		showingOnboarding = showTutorial != "NO";

		// Not sure if needed yet but registering with Cardboard
		cardboard.OnBackButton += OnBackButtonHandler;
		cardboard.OnTrigger += OnTrigger;

		photoSwitch = GetComponent<PhotoSwitch>();

		waitingToStart = true;
				
			
		bool inCardboardVRMode = false;

		if ( StaticSettings.settings != null ) {

			inCardboardVRMode = StaticSettings.settings.useVRMode;

		}

		// These instructions show only in VR mode, where starting waits for landscape orientation.
		waitingToBeginInstructions.SetActive( inCardboardVRMode );

		Camera mainCamera = Camera.main;

		distanceToUI = Vector3.Distance (UI.transform.position, mainCamera.transform.position);
		heightForUI = mainCamera.transform.position.y - UI.transform.position.y;

		Debug.LogFormat("Start showingLobby {0}", showingLobby);
		wasLandscapeMode = isInLandscape();

        backToLobbyButton.text = "Switch To";

		// Lets the intro start at once if conditions already hold; otherwise Update keeps checking
		// each frame.
		CheckIfReadyToBegin();

	}

	bool isInLandscape() {
		return Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation ==  DeviceOrientation.LandscapeRight || forceToLandscape;
	}

	bool isInPortrait() {
		return Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation ==  DeviceOrientation.PortraitUpsideDown;
	}


	/// <summary>
	/// Returns the first active panel in this fixed order, or null when none is active. During a
	/// cross-fade both panels are active, so the one listed earlier wins.
	/// </summary>
	GameObject ActiveUI () {

		GameObject[] displayPanels = { 
			lobbyUI, 
			onboardingStep1, 
			onboardingStep2, 
			roomSelector, 
			helpUI, 
			welcomeScreen 
		};

		foreach (var displayPanel in displayPanels)
		{
			if (displayPanel.activeInHierarchy) {
				return displayPanel;
			}
		}

		return null;

	}

	void OnTrigger () {
		
		// Ignored during a menu fade. The 0.2 s delay uses Invoke, which calls by name without
		// arguments, hence OnToggleMenuAnimated.
		if ( isFading )  return;

		if ( ActiveUI() == lobbyUI && !menuButtons.activeInHierarchy) {
			Invoke ("OnToggleMenuAnimated", 0.2f);
		}

		

	}

	/// <summary>
	/// Changes only the yaw, keeping pitch and roll.
	/// </summary>
	void SetYawRotation (float rotation) {
	
		Vector3 euler = transform.eulerAngles;
		euler.y = rotation;

		transform.eulerAngles = euler;

	}
	
	/// <summary>
	/// Starts the intro at most once, since waitingToStart is cleared before StartIntro runs.
	/// Without settings from the launch scene showingDevice stays false, so only landscape
	/// orientation starts it.
	/// </summary>
	void CheckIfReadyToBegin () {

		bool showingDevice = false;

		if ( StaticSettings.settings != null ) {
			showingDevice = !StaticSettings.settings.useVRMode;
		}

		if (waitingToStart) {

			if (isInLandscape () || showingDevice) {

				waitingToStart = false;

				waitingToBeginInstructions.SetActive (false);

				photoSwitch.FadeInLobbyVideo ();

				StartCoroutine (StartIntro ());
			}

		}

	}


	void Update () {

		// Step 2 is tested directly, not through ActiveUI, so it blocks repositioning even when a
		// panel earlier in ActiveUI's order is also active.
		bool isShowingLobbyPanel = ActiveUI () == lobbyUI && !menuButtons.activeInHierarchy;
		bool isShowingWelcomePanel = ActiveUI () == welcomeScreen;
		bool isShowingStep1Panel = ActiveUI () == onboardingStep1;
		bool isShowingStep2Panel = onboardingStep2.activeInHierarchy;

		if ( (isShowingLobbyPanel || isShowingWelcomePanel) || isShowingStep1Panel ) {
			
			if ( !isShowingStep2Panel) {
				FaceCamera2(UI);
			}
		}

		if ( waitingToStart ) {
			SetYawRotation (Camera.main.transform.eulerAngles.y);
		}

		CheckIfReadyToBegin ();

		// With the default totalAngle of 140 the horizontal margin is 70 + 30 = 100 degrees, so
		// looking more than 100 degrees away from the selector, or more than 50 degrees up or
		// down, closes it.
		if ( roomSelector.activeInHierarchy && TurnedAwayFromUI (roomSelector, roomButtonDistribution.totalAngle * 0.50f + 30.0f, 50.0f) ) {
			OnCloseRoomSelector ();
		}

		// The open menu fades out once the view turns more than 60 degrees from the lobby panel or
		// tilts beyond 50 degrees.
		if (lobbyUI.activeInHierarchy && menuButtons.activeInHierarchy && TurnedAwayFromUI(lobbyUI, 60.0f, 50.0f)) {
			OnToggleMenu (true);
		}

		// Face-up, face-down or unknown orientations leave the previous value unchanged.
		if (isInLandscape ()) {
			wasLandscapeMode = true;
		} else if (isInPortrait ()) {

			wasLandscapeMode = false;

		}

	}


	/// <summary>
	/// Compares headings in the horizontal plane, so a runs from 0 to 180 degrees. Pitch comes from
	/// eulerAngles.x, which wraps to 0..360: with vMargin 50, looking 60 degrees down gives 60 &gt;
	/// 50 and 60 degrees up gives 300 &lt; 310, so both count as turned away. The heading test is
	/// skipped during a menu fade; the pitch test is not.
	/// </summary>
	bool TurnedAwayFromUI(GameObject obj, float hMargin, float vMargin) {

		Vector3 fwd = Camera.main.transform.forward;
		Vector3 fwd2 = obj.transform.forward;

		fwd.y = 0.0f;
		fwd.Normalize();

		fwd2.y = 0.0f;
		fwd2.Normalize();

		float a = Vector3.Angle(fwd, fwd2);

		Vector3 rot = Camera.main.transform.eulerAngles;

		float min = hMargin;
		float max = 360.0f - min;


		/// Deems unacceptable viewing area
 		if ( ( !isFading && a > min && a < max)  || ( rot.x > vMargin && rot.x < 360.0f - vMargin) ) {
		
			return true;

		}

		return false;

	}

	void OnBackButtonHandler() {
		SceneManager.LoadScene ("Onboarding");
	}


	/// <summary>
	/// Circular the progress bar animate.
	/// </summary>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="duration">Duration.</param>
	IEnumerator CircularProgressBarAnimate( float start, float end, float duration ) {

		float timer = 0.0f;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / duration;

			float t = Mathf.SmoothStep(0.0f, 1.0f, timer);

			// timer may pass 1 on the last frame, but SmoothStep clamps t, so fillAmount finishes
			// exactly at end.
			welcomeCountdownProgress.fillAmount = Mathf.Lerp(start, end, t);

			yield  return null;

		}

	}

	/// <summary>
	/// After a 1 s pause, counts down from 5 to 0, one step per second, then cross-fades the
	/// welcome screen to onboarding on a first run or to the lobby otherwise. Each step starts a 1
	/// s fill of the ring by 0.2: at delay 5 it eases from 0 to 0.2, at delay 1 from 0.8 to 1. The
	/// loop runs six times because 0 is included.
	/// </summary>
	IEnumerator StartIntro () {

		waitingToStart = false;

		if ( playIntro ) {
			
			yield return new WaitForSeconds(1);

			welcomeLoadingText.text = "LOADING"; 

			float totalCountdown =  5;
			float delay =  totalCountdown;  //countdown from 5
			float progressStep = 1.0f / totalCountdown;

			welcomeScreen.SetActive (true);
			while ( delay >= 0 ) {

				float progress =  1.0f - (delay / totalCountdown);
				Debug.LogFormat("Starting in.. {0} progress {1}", delay, progress);

				StartCoroutine(CircularProgressBarAnimate (progress, progress + progressStep, 1.0f));

				welcomeCountdown.text = string.Format("{0}", delay);

				yield return new WaitForSeconds(1);

				// Checked after the wait, so the spin starts about 3 s into the countdown and ends
				// about 2 s later.
				if (delay == 3) {

					/// Spin the welcome logo
					StartCoroutine(SpinLogo(2.0f));

				}

				delay--;

				// READY appears for the final pass, in which the countdown shows 0.
				if (delay == 0) {
					welcomeLoadingText.text = "READY";
				}

			}

			welcomeLogo.gameObject.SetActive (false);

		}

		GameObject nextScreen = showingOnboarding ? onboardingStep1 : lobbyUI;
		yield return StartCoroutine(CrossFadeAlpha(crossFadeDuration, welcomeScreen, nextScreen));

	}
		/// <summary>
		/// The parameter hides the component's transform property. Eases the given transform
		/// between local positions and re-aims logoSpotlight at logoSpotlightTarget each frame.
		/// </summary>
		IEnumerator AnimateMove(Transform transform, Vector3 start, Vector3 end, float duration) {

			float timer = 0.0f;

			while (timer <= 1.0f) {

				timer += Time.deltaTime / duration;

				float t = Mathf.SmoothStep(0.0f, 1.0f, timer);

				transform.localPosition = Vector3.Lerp(start, end, t);


				logoSpotlight.LookAt( logoSpotlightTarget ); 

				yield  return null;

			}

		}


	IEnumerator MoveBackLogo(float delay, float duration) {

		yield return new WaitForSeconds(delay);

		Vector3 startPos  = welcomeLogo.transform.localPosition;
		// Vector3.forward here is in the parent's space, as localPosition is.
		Vector3 endPos    =  startPos + Vector3.forward * 75.0f;
		yield return StartCoroutine(AnimateMove(welcomeLogo.transform, startPos, endPos, duration));

	}

	// Rotates the welcome logo and moves it back
	IEnumerator SpinLogo(float duration) {

		float timer = 0.0f;

		float moveDuration = 0.35f;
		float spinDuration = duration;

		// With duration 2 the move starts after 1.65 s and lasts 0.35 s, so the logo reaches its
		// end point as the spin finishes.
		StartCoroutine(MoveBackLogo(duration - moveDuration, moveDuration));

		Quaternion orgRotation = welcomeLogo.rotation;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / spinDuration;

			float t = Mathf.SmoothStep(0.0f, 1.0f, timer);

			float upAxisAngle =  t * 360.0f;

			// Multiplying on the right turns the logo about its own up axis, one full turn from
			// its starting rotation.
			welcomeLogo.rotation = orgRotation * Quaternion.AngleAxis ( upAxisAngle, Vector3.up);

			yield  return null;

		}

	}




	/// <summary>
	/// Drops the camera's vertical component so the panel turns only around the vertical axis.
	/// Within 1 degree it snaps to the camera heading; otherwise each call covers 75% of the
	/// remaining turn, so over successive frames it catches up quickly. The panel is placed
	/// distanceToUI along its forward and heightForUI below the camera.
	/// </summary>
	public void FaceCamera2 (GameObject obj) {

		Transform camTransform = Camera.main.transform;

		Vector3 kAxisVector = new Vector3(1.0f, 0.0f, 1.0f);
		Vector3 forward = Vector3.Scale(camTransform.forward, kAxisVector);
		
		forward.Normalize();

		Vector3 camPos = camTransform.position;

		float a = Vector3.Angle (forward, obj.transform.forward);

		if (a < 1.0f ) {

			obj.transform.forward = forward;
			obj.transform.position = camPos + forward * distanceToUI - (heightForUI * Vector3.up);

			return;

		}

		obj.transform.forward = Vector3.Slerp ( obj.transform.forward, forward, 0.75f);

		obj.transform.position = camPos + obj.transform.forward * distanceToUI - (heightForUI * Vector3.up) ;

	}



	/// <summary>
	/// Ignored while a cross-fade runs, so only one panel change happens at a time; faceCamera
	/// moves the target in front of the gaze before it fades in.
	/// </summary>
	public void TransitionUI( GameObject from, GameObject to, bool faceCamera = true ) {

		if (!isCrossFading) {
			
			Debug.Log( string.Format("Transition from {0}, to {1}", from.name, to.name) );

			if ( faceCamera ) FaceCamera2 ( to) ;

			StartCoroutine( CrossFadeAlpha( crossFadeDuration, from, to ) );

		}
	}


	/// <summary>
	/// Keeps each material's RGB and replaces its alpha with t.
	/// </summary>
	void SetMaterialAlpha (float t,  MeshRenderer[] meshRenderers ) {
		

		for (int i = 0; i < meshRenderers.Length; ++i) {

			Color color = meshRenderers[i].material.color;

			color.a = t;

			meshRenderers[i].material.color = color; 

		}

	}

	/// <summary>
	/// isCrossFading covers panel transitions; isFading covers menu fades and blocks OnTrigger,
	/// menu toggles and the heading test in TurnedAwayFromUI.
	/// </summary>
	bool isCrossFading;
	bool isFading;

	/// <summary>
	/// speed is the duration in seconds. Both panels stay active while timer runs from 0 past 1;
	/// from is deactivated only at the end, and isCrossFading is cleared after it.
	/// </summary>
	IEnumerator CrossFadeAlpha( float speed, GameObject from, GameObject to ){

		isCrossFading = true;

		CanvasRenderer[]   fromC = from.GetComponentsInChildren<CanvasRenderer>();
		CanvasRenderer[]   toC = to.GetComponentsInChildren<CanvasRenderer>();

		MeshRenderer[] meshFrom = from.GetComponentsInChildren<MeshRenderer>();
		MeshRenderer[] meshTo = to.GetComponentsInChildren<MeshRenderer>();

		foreach (CanvasRenderer r in toC) 
			r.SetAlpha(0.0f);

		to.SetActive (true);

		float timer = 0.0f;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / speed;

			foreach (CanvasRenderer r in fromC) 
				r.SetAlpha(1.0f - timer);

			foreach (CanvasRenderer r in toC) 
				r.SetAlpha(timer);


			SetMaterialAlpha (1.0f - timer, meshFrom );
			SetMaterialAlpha (timer, meshTo );

			yield  return null;

		}

		from.SetActive (false);

		isCrossFading = false;

	}

	/// <summary>
	/// Leaves the renderers at zero alpha after deactivating obj; FadeIn raises alpha again from 0.
	/// </summary>
	IEnumerator FadeOut(float speed, GameObject obj) {

		isFading = true;
			
		CanvasRenderer[] comps = obj.GetComponentsInChildren<CanvasRenderer>();

		float timer = 0.0f;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / speed;

			foreach (CanvasRenderer c in comps) 
				c.SetAlpha(1.0f - timer);


			yield  return null;

		}

		obj.SetActive (false);

		isFading = false;

	}

	IEnumerator FadeIn(float speed, GameObject obj) {

		isFading = true;

		// obj is activated before collecting renderers because GetComponentsInChildren skips
		// inactive objects by default.
		obj.SetActive (true);

		CanvasRenderer[] comps = obj.GetComponentsInChildren<CanvasRenderer>();

		float timer = 0.0f;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / speed;

			foreach (CanvasRenderer c in comps) 
				c.SetAlpha(timer);


			yield  return null;

		}

		isFading = false;

	}

	/// <summary>
	/// Jumps from whichever panel is active to the lobby without turning it toward the camera.
	/// </summary>
	public void OnTurnedAwayDuringOnboarding () {

		Debug.LogFormat( "Left View Area!!" );

		if (!isFading) {

			TransitionUI(ActiveUI (), lobbyUI, false);
		}



	}


	public void OnSkipWelcomeScreen ()
	{
		Debug.Log( "OnSkipWelcomeScreen" );

		// StopAllCoroutines ends the countdown, its ring animations and the logo spin; the
		// isCrossFading guard keeps it from cutting a running cross-fade short.
		if (!isCrossFading) {

			// stop welcome coroutines
			StopAllCoroutines ();


            TransitionUI (ActiveUI(), showingOnboarding ? onboardingStep1 : lobbyUI, true);
		}


	}

	public void OnTopButtonTapped() {

		if (!isFading) {
			Debug.LogFormat( "Device Button Tapped!" );

			TransitionUI (ActiveUI (), lobbyUI, false);

			// Onboarding is marked finished, so a later skip of the welcome screen goes to the
			// lobby.
			showingOnboarding = false;
		}
	}

	/// <summary>
	/// Fades the lobby button label and the next-lobby logo out together over fadeSpeed seconds,
	/// swaps the text and the sprite from PhotoSwitch.LobbyLogo, waits one frame and fades both
	/// back in. Only the alpha channels change.
	/// </summary>
	IEnumerator FadeBackToLobbyText(string text, float fadeSpeed, bool showNextLogo) {

		float t = 0.0f;


		Color color =  backToLobbyButton.color;
		Color imageColor =  nextLobbyLogo.color;


		while (t <= 1.0f) {

			t += Time.deltaTime / fadeSpeed;

			color.a =  1.0f - t;

			imageColor.a = color.a;

			backToLobbyButton.color  = color;
			nextLobbyLogo.color = imageColor;

			yield return null;

		}

		backToLobbyButton.text = text;

		nextLobbyLogo.sprite = photoSwitch.LobbyLogo(showNextLogo);

		yield return null;

		t = 0.0f;

		while (t <= 1.0f) {

			t += Time.deltaTime / fadeSpeed;

			color.a =  t;

			imageColor.a = color.a;

			backToLobbyButton.color  = color;
			nextLobbyLogo.color = imageColor;

			yield return null;

		}

		Debug.LogFormat("backToLobbyButton.color {0}", backToLobbyButton.color);
	}

	void ShowSwitchToLobbyButton() {

		StartCoroutine( FadeBackToLobbyText("Switch To", crossFadeDuration, true) );
	}

	void ShowReturnToLobbyButton() {


		StartCoroutine( FadeBackToLobbyText("Return To", crossFadeDuration, false) );
	}

	/// <summary>
	/// showingLobby is passed before being set to true, so PhotoSwitch receives whether the lobby
	/// was already showing; the menu is then toggled.
	/// </summary>
	public void OnSwitchLobby() {

		if (!photoSwitch.isFading) {

			ShowSwitchToLobbyButton ();

			photoSwitch.SwitchToLobbyVideo(showingLobby);

			showingLobby = true;

			OnToggleMenu ();

		}

	}


	public void OpenRoomSelector () {
		TransitionUI(lobbyUI, roomSelector, false);
	}

	public void OnCloseRoomSelector() {
		TransitionUI( roomSelector, lobbyUI, false );

		// With the default crossFadeDuration of 0.4 the buttons collapse over 0.6 s, outlasting
		// the panel fade.
		roomButtonDistribution.CloseSelector (crossFadeDuration * 1.5f);
	}

	public void OnSelectRoom(int index) {

		// Ignored while a photo fade or the selector's button animation runs, so a tap
		// mid-animation cannot start a second switch.
		if (!photoSwitch.isFading && !roomButtonDistribution.isAnimating) {

			Debug.LogFormat("OnSeletRoom {0}", index);

			showingLobby = false;

			ShowReturnToLobbyButton ();

			photoSwitch.SwitchToRoomTexture(index);

			OnCloseRoomSelector ();

			OnToggleMenu ();
		}


	}

	public void OnSelectHelp () {
		TransitionUI(lobbyUI, helpUI, false);

		OnToggleMenu ();
	}


	public void OnCloseHelp () {
		TransitionUI(helpUI, lobbyUI, false);

		// Passing false toggles the menu without a fade.
		OnToggleMenu (false);
	}



	public void OnStartTutorialFromHelp () {

		showingOnboarding = true;

		TransitionUI(helpUI, onboardingStep1, false);
	}


	/// <summary>
	/// GetComponentsInChildren includes obj itself, so matches on obj are skipped by comparing
	/// instance IDs; returns the first descendant match, or null when there is none.
	/// </summary>
	public static T GetComponentInChildrenNotInSelf<T>(GameObject obj) where T : MonoBehaviour
	{
		T[] components = obj.GetComponentsInChildren<T>();

		foreach (var c in components)
		{

			if (c.gameObject.GetInstanceID() != obj.GetInstanceID())
			{
				return c;

			}
		}

		return default(T);
	}


	/// <summary>
	/// A no-argument wrapper so Invoke, which calls by name, can toggle the menu with animation.
	/// </summary>
	void OnToggleMenuAnimated() {
		OnToggleMenu();
	}

	/// <summary>
	/// Toggles menu visibility and the button caption, and does nothing while a menu fade runs. The
	/// caption is the first Text under hideMenuButton.
	/// </summary>
	public void OnToggleMenu (bool animated = true) {
		
		Text toggleText = hideMenuButton.GetComponentInChildren<Text>();

		if ( !isFading && menuButtons.activeInHierarchy ) {

			if (animated)
				StartCoroutine( FadeOut (crossFadeDuration, menuButtons) );
			else
				menuButtons.SetActive(false);

			toggleText.text = "SHOW MENU";


		} else if ( !isFading ) {
	
			if (animated)
				StartCoroutine( FadeIn (crossFadeDuration, menuButtons ) );
			else
				menuButtons.SetActive(true);

			

			toggleText.text = "HIDE MENU";
		}

	}

}
