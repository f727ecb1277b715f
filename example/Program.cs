// The host's part, as the engine and the phone would play it: builds the two scenes as the editor
// wired them, runs the stand-in's frame loop, takes commands on standard input and prints what the
// screen shows.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Commands reach the behaviours only through frames. trigger and key each run one frame
/// themselves. Changes made by turn or orientation are read during the frames of a later wait.
/// </summary>
public static class Program {

	/// <summary>
	/// The lobby viewer's head, replaced by every LobbyTest build; turn rotates it. Before the
	/// lobby is first built it is null, and turn prints an error.
	/// </summary>
	static Transform head;

	/// <summary>
	/// Reads commands until standard input ends or the app calls Application.Quit, which sets
	/// hasQuit. A quit is noticed only before the next line is read.
	/// </summary>
	public static void Main () {
		Load();
		string line;
		while (!Application.hasQuit && (line = Console.ReadLine()) != null) Command(line);
	}

	// Registers the scenes and starts the app in "Onboarding", the phone upright: the scene is built
	// at the end of the first frame and started in the second.
	public static void Load () {
		SceneManager.builders["Onboarding"] = Onboarding;
		SceneManager.builders["LobbyTest"] = LobbyTest;
		Input.deviceOrientation = DeviceOrientation.Portrait;
		Screen.orientation = ScreenOrientation.Portrait;
		SceneManager.LoadScene("Onboarding");
		Engine.Frame();
		Engine.Frame();
	}

	/// <summary>
	/// Words are split on runs of spaces, so "wait  0.5" still works and a blank line does nothing.
	/// Any exception is printed as one error line and the loop goes on; a missing or unparsable
	/// argument is one such case.
	/// </summary>
	public static void Command (string line) {
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return;
		try {
			switch (w[0]) {
			// Frames are whole: the seconds are divided by Time.deltaTime and rounded. With the
			// stub's 1/64 s, wait 0.5 runs 32 frames and wait 0.01 runs one (0.64 rounds to 1).
			case "wait": Engine.Run(float.Parse(w[1])); break;
			// Yaw comes first, pitch second, and roll is always 0, so "turn 50 -20" faces 50
			// degrees right and 20 up (positive pitch looks down). The rotation is absolute, not
			// added to the previous one.
			case "turn": head.rotation = Quaternion.Euler(w.Length > 2 ? float.Parse(w[2]) : 0, float.Parse(w[1]), 0); break;
			case "orientation": Input.deviceOrientation = Enum.Parse<DeviceOrientation>(w[1]); break;
			// A tap lasts exactly one frame: the frame run here sees mousePressed and clears it at
			// its end.
			case "trigger": Input.mousePressed = true; Engine.Frame(); break;
			case "key": Input.pressedKey = Enum.Parse<KeyCode>(w[1]); Engine.Frame(); break;
			case "look": Look(); break;
			default: Call(w); break;
			}
		} catch (Exception e) {
			// MethodInfo.Invoke wraps a behaviour's own exception, so the inner message is the one
			// worth showing.
			Console.WriteLine("error: " + (e.InnerException ?? e).Message);
		}
	}

	// A button's onClick: the public method of that name on the scene's behaviours. A GameObject is
	// named, and a generic method takes MonoBehaviour.
	static void Call (string[] w) {
		// Behaviours are searched in object creation order, inactive objects included. Only the
		// first behaviour with a matching method is called, so a later one with the same method
		// name is never reached.
		foreach (MonoBehaviour b in Engine.objects.SelectMany(go => go.GetComponents<MonoBehaviour>())) {
			// A name alone finds public instance and static methods. An overloaded name throws
			// AmbiguousMatchException, which Command prints.
			MethodInfo m = b.GetType().GetMethod(w[0]);
			if (m == null) continue;
			if (m.IsGenericMethodDefinition) m = m.MakeGenericMethod(typeof(MonoBehaviour));
			// Without an argument, each parameter gets its declared default. With one, every
			// parameter receives that same word: a GameObject parameter gets the first object of
			// that name, and anything else is converted. So "OnSelectRoom 3" passes the int 3, and
			// "StartVRViewer False" passes the bool false.
			object[] args = m.GetParameters().Select(p => w.Length < 2 ? p.DefaultValue
				: p.ParameterType == typeof(GameObject) ? Engine.objects.First(go => go.name == w[1])
				: Convert.ChangeType(w[1], p.ParameterType)).ToArray();
			object result = m.Invoke(b, args);
			// A returned Component prints as its type and its object's name. Any other result,
			// null included, prints as "null".
			if (m.ReturnType != typeof(void)) Console.WriteLine("= " + (result is Component c ? c.GetType().Name + " on " + c.gameObject.name : "null"));
			return;
		}
		Console.WriteLine("unknown command: " + w[0]);
	}

	/// <summary>
	/// Prints each root in creation order and lets Print walk down its tree.
	/// </summary>
	static void Look () {
		Console.WriteLine("{0} at {1:F2} s, screen {2}", SceneManager.activeScene, Time.time, Screen.orientation);
		foreach (GameObject go in Engine.objects) {
			if (go.transform.parent == null) Print(go.transform, 0);
		}
	}

	static void Print (Transform t, int depth) {
		// An inactive object hides its whole subtree, as it would on screen, even children that
		// are active themselves.
		if (!t.gameObject.activeSelf) return;
		// Each component adds its own fragment, in the order the components were added.
		string shows = string.Concat(t.gameObject.GetComponents<Component>().Select(Shows));
		Console.WriteLine("{0}{1} at {2} turned {3}{4}", new string(' ', depth * 2), t.gameObject.name, t.position, t.eulerAngles, shows);
		foreach (Transform child in t) Print(child, depth + 1);
	}

	static string Shows (Component c) {
		switch (c) {
		// Line breaks are flattened so that each object stays on one output line.
		case Text text: return string.Format(", text \"{0}\" alpha {1:F2}", text.text.Replace("\n", " "), text.color.a);
		case Image image: return string.Format(", sprite {0} fill {1:F2} colour {2}", image.sprite?.name, image.fillAmount, image.color);
		case CanvasRenderer r: return string.Format(", renderer alpha {0:F2}", r.GetAlpha());
		case Button button: return ", button enabled " + button.enabled;
		case Animator animator: return ", animator " + animator.state;
		case MeshRenderer sphere:
			MovieTexture movie = sphere.material.mainTexture as MovieTexture;
			// The texture name is empty while the sphere has no texture, and " playing" is added
			// only for a movie that is running.
			return string.Format(", texture {0} alpha {1:F2}{2}", sphere.material.mainTexture?.name, sphere.material.color.a, movie != null && movie.isPlaying ? " playing" : "");
		}
		return "";
	}

	/// <summary>
	/// Passing false keeps the local position and rotation, so a new child sits at its parent's
	/// origin until it is moved. A null parent leaves the object at the root.
	/// </summary>
	static GameObject Make (string name, GameObject parent, params Type[] types) {
		GameObject go = new GameObject(name, types);
		go.transform.SetParent(parent?.transform, false);
		return go;
	}

	/// <summary>
	/// Every UI element gets a RectTransform. With T = RectTransform the result is a bare element
	/// whose transform is the returned component. Images and texts also receive a CanvasRenderer
	/// through AddComponent.
	/// </summary>
	static T UI<T> (string name, GameObject parent) where T : Component {
		return Make(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	/// <summary>
	/// Panels start hidden. Their behaviours and their children's behaviours get Awake and OnEnable
	/// only once the panel is shown.
	/// </summary>
	static GameObject Panel (string name, GameObject parent) {
		GameObject panel = UI<Image>(name, parent).gameObject;
		panel.SetActive(false);
		return panel;
	}

	/// <summary>
	/// Awake and OnEnable are held back while a builder runs, so fields can be wired after the
	/// components exist. The behaviours wake once the builder returns.
	/// </summary>
	static void Onboarding () {
		GameObject canvas = Make("Canvas", null, typeof(RectTransform));
		IntroViewController intro = Make("IntroViewController", canvas, typeof(IntroViewController)).GetComponent<IntroViewController>();
		// StaticSettings sits on a root of its own. Engine.Load keeps or drops whole trees by
		// their root, so marking this object kept carries it into the lobby scene.
		intro.settings = Make("StaticSettings", null, typeof(StaticSettings)).GetComponent<StaticSettings>();
		intro.viewerScreen = UI<Image>("ViewerScreen", canvas).gameObject;
		intro.versionLabel = UI<Text>("VersionLabel", intro.viewerScreen);
		intro.getTheAppCaption = UI<Text>("GetTheAppCaption", intro.viewerScreen);
		intro.dismissLaunchDialogButton = UI<Button>("DismissLaunchDialogButton", intro.viewerScreen);
		intro.loadingBackground = Panel("LoadingBackground", canvas).GetComponent<Image>();
	}

	static void LobbyTest () {
		GameObject cardboard = Make("CardboardMain", null, typeof(Cardboard));
		// The Main Camera is made a child of the head, so it follows every turn; FaceCamera is
		// later given this camera.
		head = Make("Head", cardboard, typeof(CardboardHead)).transform;
		Transform camera = Make("Main Camera", head.gameObject, typeof(Camera)).transform;

		// Both behaviours share one object, so each is reachable from the other with GetComponent,
		// as the tests do for PhotoSwitch.
		GameObject lobbyObject = Make("Lobby", null, typeof(LobbyViewController), typeof(PhotoSwitch));
		LobbyViewController lobby = lobbyObject.GetComponent<LobbyViewController>();
		lobby.cardboard = cardboard.GetComponent<Cardboard>();
		PhotoSwitch photos = lobbyObject.GetComponent<PhotoSwitch>();
		// The sphere starts with no texture at all.
		photos.sphere = Make("Sphere", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		photos.lobbyVideos = new[] { new MovieTexture { name = "Lobby1Video" }, new MovieTexture { name = "Lobby2Video" } };
		photos.lobbyLogos = new[] { new Sprite { name = "Lobby1Logo" }, new Sprite { name = "Lobby2Logo" } };
		// Five photos, Room0Photo to Room4Photo, one for each of the five room buttons built
		// below.
		photos.roomTextures = Enumerable.Range(0, 5).Select(i => new Texture { name = "Room" + i + "Photo" }).ToArray();

		lobby.UI = Make("UI", null, typeof(RectTransform));
		// The UI root starts 3 ahead and 0.5 below the origin, where the head and camera sit.
		lobby.UI.transform.position = new Vector3(0, -0.5f, 3);

		lobby.lobbyUI = Panel("LobbyUI", lobby.UI);
		UI<Button>("TopButton", lobby.lobbyUI);
		lobby.menuButtons = UI<RectTransform>("MenuButtons", lobby.lobbyUI).gameObject;
		// The menu buttons stay hidden inside the lobby UI until the lobby shows them.
		lobby.menuButtons.SetActive(false);
		GameObject switchButton = UI<Button>("SwitchButton", lobby.menuButtons).gameObject;
		lobby.backToLobbyButton = UI<Text>("Text", switchButton);
		lobby.nextLobbyLogo = UI<Image>("NextLobbyLogo", switchButton);
		// The switch button starts on the second lobby's logo. That is what
		// PhotoSwitch.LobbyLogo(true) gives while the first lobby plays: (0 + 1) % 2 = 1.
		lobby.nextLobbyLogo.sprite = photos.lobbyLogos[1];
		UI<Button>("RoomsButton", lobby.menuButtons);
		UI<Button>("HelpButton", lobby.menuButtons);
		lobby.hideMenuButton = UI<Button>("HideMenuButton", lobby.menuButtons).gameObject;
		// The hide button's label is a child Text, found through GetComponentInChildren.
		UI<Text>("Text", lobby.hideMenuButton);

		lobby.onboardingStep1 = Panel("OnboardingStep1", lobby.UI);
		lobby.onboardingStep2 = Panel("OnboardingStep2", lobby.UI);
		lobby.helpUI = Panel("HelpUI", lobby.UI);

		lobby.welcomeScreen = Panel("WelcomeScreen", lobby.UI);
		lobby.welcomeLogo = UI<Image>("WelcomeLogo", lobby.welcomeScreen).transform;
		lobby.logoSpotlight = UI<RectTransform>("LogoSpotlight", lobby.welcomeScreen);
		lobby.logoSpotlight.localPosition = new Vector3(0, 1, -1);
		lobby.logoSpotlightTarget = UI<RectTransform>("LogoSpotlightTarget", lobby.welcomeLogo.gameObject);
		lobby.welcomeCountdown = UI<Text>("WelcomeCountdown", lobby.welcomeScreen);
		lobby.welcomeCountdownProgress = UI<Image>("WelcomeCountdownProgress", lobby.welcomeScreen);
		// The countdown's progress image starts empty; Image clamps fillAmount to 0..1.
		lobby.welcomeCountdownProgress.fillAmount = 0;
		lobby.welcomeLoadingText = UI<Text>("WelcomeLoadingText", lobby.welcomeScreen);

		lobby.roomSelector = Panel("RoomSelector", lobby.UI);
		lobby.roomSelector.AddComponent(typeof(DeselectButtons));
		lobby.roomButtonDistribution = UI<DistributeHotelRoomButtons>("RoomButtons", lobby.roomSelector);
		// Each room button has the Image, Button and Animator that the selector changes. The Image
		// colour and the Animator state both show in look.
		for (int i = 0; i < 5; i++) {
			Make("Room" + i + "Button", lobby.roomButtonDistribution.gameObject, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator));
		}

		// The instructions sit on a root of their own at (1, -0.5, 2), outside the UI tree, and
		// FaceCamera is pointed at the head's camera.
		lobby.waitingToBeginInstructions = Make("WaitingToBeginInstructions", null, typeof(RectTransform), typeof(Text), typeof(FaceCamera));
		lobby.waitingToBeginInstructions.transform.position = new Vector3(1, -0.5f, 2);
		lobby.waitingToBeginInstructions.GetComponent<FaceCamera>().traget = camera;
	}
}
