/*
 * Checks the app's behaviour by typing the same commands that standard input would through
 * Program.Command, then reading the wired objects directly. Install reloads the intro scene and
 * deletes the tutorial preference. Lobby and InLobby walk a test to a known point in the lobby
 * first. Time passes only through wait, in whole 1/64 s frames. Console output is captured by
 * swapping Console.Out for the length of the commands.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: one test at a time, each from a freshly installed app.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Jobs {

	/// <summary>
	/// xUnit builds a new instance for every test, so Install runs before each one.
	/// </summary>
	public Jobs () { Install(); }

	static void Install () {
		PlayerPrefs.DeleteKey("ShowTutorial");
		Program.Load();
	}

	/// <summary>
	/// Command catches and prints every exception, so a failing command doesn't fail a test on its
	/// own; only the assertions do.
	/// </summary>
	static void Do (params string[] lines) {
		foreach (string line in lines) Program.Command(line);
	}

	/// <summary>
	/// Console.Out is restored afterwards; this can't be skipped by a throw, since Command itself
	/// never throws.
	/// </summary>
	static string Output (params string[] lines) {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		Do(lines);
		Console.SetOut(console);
		return output.ToString();
	}

	/// <summary>
	/// Searches components in object creation order and throws InvalidOperationException when none
	/// exists.
	/// </summary>
	static T Find<T> () { return Engine.objects.Select(go => go.GetComponent<T>()).First(c => c != null); }

	static LobbyViewController Lobby (bool vrMode = false) {
		// The bool prints as "False" or "True", which Call converts back for StartVRViewer. The 32
		// frames of wait 0.5 are enough to load LobbyTest.
		Do("StartVRViewer " + vrMode, "wait 0.5");
		return Find<LobbyViewController>();
	}

	// Past the welcome screen and onboarding step 1, to the lobby with the menu hidden.
	static LobbyViewController InLobby () {
		LobbyViewController lobby = Lobby();
		// Skips the welcome at 1.1 s, leaves onboarding step 1 with the top button, then lets each
		// transition finish.
		Do("wait 1.1", "OnSkipWelcomeScreen", "wait 0.5", "OnTopButtonTapped", "wait 0.5");
		return lobby;
	}

	/// <summary>
	/// Gives null while the sphere has no texture.
	/// </summary>
	static string Texture (LobbyViewController lobby) { return lobby.GetComponent<PhotoSwitch>().sphere.material.mainTexture?.name; }

	/// <summary>
	/// Compass heading around y, in degrees: +z is 0 and +x is 90, so (1, 0, 1) gives 45.
	/// </summary>
	static double Yaw (Vector3 v) { return Math.Atan2(v.x, v.z) * Mathf.Rad2Deg; }

	[Fact]
	public void IntroShowsVersionAndCaption () {
		IntroViewController intro = Find<IntroViewController>();
		Assert.Equal("v1.0", intro.versionLabel.text);
		Assert.Contains("Google Play", intro.getTheAppCaption.text);
	}

	[Fact]
	public void StartViewerFadesTurnsAndLoadsTheLobbyOnce () {
		CanvasRenderer background = Find<IntroViewController>().loadingBackground.GetComponent<CanvasRenderer>();
		// The second request arrives mid-fade, 0.2 s after the first. The assertions below expect
		// the first request's false and a single scene load.
		Do("StartVRViewer false", "wait 0.2", "StartVRViewer true");
		// About 0.2 s into the loading background's fade, its alpha is expected between 0.4 and
		// 0.8.
		Assert.InRange(background.GetAlpha(), 0.4f, 0.8f);
		Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		string output = Output("wait 0.5");
		Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
		Assert.Equal("LobbyTest", SceneManager.activeScene);
		Assert.False(StaticSettings.settings.useVRMode);
		Assert.Single(output.Split('\n'), line => line.StartsWith("Loaded scene"));
	}

	[Fact]
	public void DismissStartsVRModeAfterTwoSecondsUnlessATapComesFirst () {
		// The button stays disabled through 1.9 s. By 2.5 s the lobby has loaded in VR mode
		// without a tap.
		Do("OnStartLoadingSequence", "wait 1.9");
		Assert.False(Find<IntroViewController>().dismissLaunchDialogButton.enabled);
		Assert.Equal("Onboarding", SceneManager.activeScene);
		Do("wait 0.6");
		Assert.Equal("LobbyTest", SceneManager.activeScene);
		Assert.True(StaticSettings.settings.useVRMode);
		Program.Load();
		// A tap at 1.5 s, before the two seconds run out, picks handheld mode instead.
		Do("OnStartLoadingSequence", "wait 1.5", "StartVRViewer false", "wait 2");
		Assert.False(StaticSettings.settings.useVRMode);
	}

	[Fact]
	public void LinksOpenTheirURLs () {
		string output = Output("OnBookHotelRoom", "OnMoreInformation", "OnGetTheApp");
		Assert.Equal(3, output.Split('\n').Count(line => line.StartsWith("Open URL https://")));
		Assert.Contains("Open URL https://play.google.com/store/apps/details?id=", output);
	}

	[Fact]
	public void BackKeyQuitsTheIntro () {
		Assert.Contains("Application quit", Output("key Escape"));
	}

	[Fact]
	public void LobbyBeginsAtOnceHandheldAndOnLandscapeInVR () {
		Assert.Equal("Lobby1Video", Texture(Lobby()));
		// A handheld visit stores "NO" for ShowTutorial. Install deletes the key again, but
		// Program.Load alone doesn't.
		Assert.Equal("NO", PlayerPrefs.GetString("ShowTutorial"));
		Program.Load();
		LobbyViewController lobby = Lobby(true);
		// In VR mode the lobby waits with its instructions and no texture until the phone lies
		// landscape left.
		Do("wait 2");
		Assert.True(lobby.waitingToBeginInstructions.activeSelf);
		Assert.Null(Texture(lobby));
		// A second later the video plays at full alpha, since its fade lasts 0.5 s.
		Do("orientation LandscapeLeft", "wait 1");
		Assert.False(lobby.waitingToBeginInstructions.activeSelf);
		MeshRenderer sphere = lobby.GetComponent<PhotoSwitch>().sphere;
		Assert.True(((MovieTexture)sphere.material.mainTexture).isPlaying);
		Assert.Equal(1f, sphere.material.color.a);
	}

	[Fact]
	public void WelcomeCountsDownSpinsTheLogoAndGoesToStep1 () {
		LobbyViewController lobby = Lobby();
		// At 1 s the countdown reads 5. At 2 s it reads 4 with about a third of the progress
		// filled. At 5 s it reads 1 with the logo facing away, its yaw between 90 and 270.
		Do("wait 1");
		Assert.Equal("LOADING", lobby.welcomeLoadingText.text);
		Assert.Equal("5", lobby.welcomeCountdown.text);
		Do("wait 1");
		Assert.Equal("4", lobby.welcomeCountdown.text);
		Assert.InRange(lobby.welcomeCountdownProgress.fillAmount, 0.2f, 0.4f);
		Do("wait 3");
		Assert.Equal("1", lobby.welcomeCountdown.text);
		Assert.InRange(lobby.welcomeLogo.eulerAngles.y, 90f, 270f);
		Do("wait 1");
		Assert.Equal("0", lobby.welcomeCountdown.text);
		Assert.Equal("READY", lobby.welcomeLoadingText.text);
		Assert.Equal(75f, lobby.welcomeLogo.localPosition.z);
		Do("wait 1.5");
		Assert.False(lobby.welcomeLogo.gameObject.activeSelf || lobby.welcomeScreen.activeSelf);
		Assert.True(lobby.onboardingStep1.activeSelf);
		// Program.Load keeps the "NO" from the first visit, so this visit is expected to go
		// straight to the lobby UI instead of step 1.
		Program.Load();
		lobby = Lobby();
		Do("wait 7.5");
		Assert.True(lobby.lobbyUI.activeSelf);
		Assert.False(lobby.onboardingStep1.activeSelf);
	}

	[Fact]
	public void SkippingTheWelcomeStopsTheCountdown () {
		LobbyViewController lobby = Lobby();
		// Skipping at 1.5 s freezes the countdown at 5, even 5 s later.
		Do("wait 1.5", "OnSkipWelcomeScreen", "wait 5");
		Assert.True(lobby.onboardingStep1.activeSelf);
		Assert.False(lobby.welcomeScreen.activeSelf);
		Assert.Equal("5", lobby.welcomeCountdown.text);
	}

	[Fact]
	public void LeavingOnboardingGoesToTheLobby () {
		LobbyViewController lobby = Lobby();
		Do("wait 1.1", "OnTopButtonTapped", "wait 7");
		Assert.True(lobby.lobbyUI.activeSelf);
		Assert.False(lobby.onboardingStep1.activeSelf || lobby.welcomeScreen.activeSelf);
		// Install deletes the tutorial preference, so onboarding shows again for the second way
		// out.
		Install();
		lobby = Lobby();
		Do("wait 1.1", "OnSkipWelcomeScreen", "wait 0.5", "OnTurnedAwayDuringOnboarding", "wait 0.5");
		Assert.True(lobby.lobbyUI.activeSelf);
		Assert.False(lobby.onboardingStep1.activeSelf);
	}

	[Fact]
	public void TriggerOpensTheMenuAndTurningAwayClosesIt () {
		LobbyViewController lobby = InLobby();
		// wait 0.1 runs 6 frames and wait 0.2 runs 13 more, so the menu is expected to appear
		// between 6 and 19 frames after the tap.
		Do("trigger", "wait 0.1");
		Assert.False(lobby.menuButtons.activeSelf);
		Do("wait 0.2");
		Assert.True(lobby.menuButtons.activeSelf);
		Assert.Equal("HIDE MENU", lobby.hideMenuButton.GetComponentInChildren<Text>().text);
		Do("wait 0.5", "OnToggleMenu", "wait 0.5");
		Assert.False(lobby.menuButtons.activeSelf);
		Do("OnToggleMenu", "wait 0.5", "turn 70", "wait 0.5");
		Assert.False(lobby.menuButtons.activeSelf);
	}

	[Fact]
	public void MenuStaysWithinItsMarginsAndPitchWraps () {
		LobbyViewController lobby = InLobby();
		// turn takes yaw then pitch, and a pitch of -20 reads back from the stub's eulerAngles as
		// 340. The menu must still stay open there, while a pitch of 55 closes it.
		Do("OnToggleMenu", "wait 0.5", "turn 50 -20", "wait 0.5");
		Assert.True(lobby.menuButtons.activeSelf);
		Do("turn 0 55", "wait 0.5");
		Assert.False(lobby.menuButtons.activeSelf);
	}

	[Fact]
	public void UIFollowsTheFlattenedGaze () {
		Transform ui = InLobby().UI.transform;
		// 0.01 s is one frame. After that single frame the UI's yaw is expected at 30, on its way
		// to 40.
		Do("turn 40 20", "wait 0.01");
		Assert.Equal(30, ui.eulerAngles.y, 1);
		Do("wait 0.5");
		Assert.Equal(40, Yaw(ui.position), 1);
		Assert.Equal(0, ui.eulerAngles.x, 1);
		Assert.Equal(-0.5, ui.position.y, 3);
		// sqrt(9.25) is the length of the UI's starting offset (0, -0.5, 3): 0.25 + 9 = 9.25.
		Assert.Equal(Math.Sqrt(9.25), Math.Sqrt(ui.position.x * ui.position.x + ui.position.z * ui.position.z), 3);
	}

	[Fact]
	public void RoomSelectorSpreadsItsButtonsInTwoRowsAndClosesWhenTurnedAway () {
		LobbyViewController lobby = InLobby();
		Transform[] buttons = lobby.roomButtonDistribution.transform.Cast<Transform>().ToArray();
		buttons[0].GetComponent<Image>().color = Color.white;
		Do("OpenRoomSelector", "wait 0.5");
		Assert.False(lobby.lobbyUI.activeSelf);
		Assert.Equal(Color.green, buttons[0].GetComponent<Image>().color);
		Assert.Equal("Normal", buttons[0].GetComponent<Animator>().state);
		// Three buttons form the upper row at -46.7, 0 and 46.7 degrees. The two below sit at
		// -23.3 and 23.3 degrees, lower in y.
		Assert.Equal(new[] { -46.7, 0, 46.7, -23.3, 23.3 }, buttons.Select(b => Math.Round(Yaw(b.position), 1)));
		Assert.Equal(new[] { -0.3, -0.3, -0.3, -0.7, -0.7 }, buttons.Select(b => Math.Round(b.position.y, 2)));
		Do("OnCloseRoomSelector", "wait 0.5");
		Assert.True(lobby.lobbyUI.activeSelf && !lobby.roomSelector.activeSelf);
		Assert.InRange(Math.Abs(Yaw(buttons[0].position)), 0, 40);
		Do("OpenRoomSelector", "wait 0.5", "turn 90", "wait 0.5");
		Assert.True(lobby.roomSelector.activeSelf);
		Do("turn 110", "wait 0.5");
		Assert.False(lobby.roomSelector.activeSelf);
	}

	[Fact]
	public void SelectingARoomShowsItsPhotoAndClosesSelectorAndMenu () {
		LobbyViewController lobby = InLobby();
		MovieTexture video = (MovieTexture)lobby.GetComponent<PhotoSwitch>().sphere.material.mainTexture;
		// Room 3 shows Room3Photo and stops the lobby video. The switch button then offers a
		// return to the current, first lobby.
		Do("OnToggleMenu", "wait 0.5", "OpenRoomSelector", "wait 0.5", "OnSelectRoom 3", "wait 1.5");
		Assert.Equal("Room3Photo", Texture(lobby));
		Assert.False(video.isPlaying);
		Assert.Equal("Return To", lobby.backToLobbyButton.text);
		Assert.Equal("Lobby1Logo", lobby.nextLobbyLogo.sprite.name);
		Assert.False(lobby.roomSelector.activeSelf || lobby.menuButtons.activeSelf);
	}

	[Fact]
	public void SwitchingGoesToTheNextLobbyOrBackFromARoom () {
		LobbyViewController lobby = InLobby();
		// The second switch comes in the same frame, during the first one's fade, and has no
		// effect: the result is Lobby2Video. Its next logo wraps to the first one, (1 + 1) % 2 =
		// 0.
		Do("OnToggleMenu", "wait 0.5", "OnSwitchLobby", "OnSwitchLobby", "wait 1.5");
		Assert.Equal("Lobby2Video", Texture(lobby));
		Assert.Equal("Switch To", lobby.backToLobbyButton.text);
		Assert.Equal("Lobby1Logo", lobby.nextLobbyLogo.sprite.name);
		Assert.False(lobby.menuButtons.activeSelf);
		// Switching from a room goes back to the current lobby without advancing it, so
		// Lobby2Video shows again.
		Do("OpenRoomSelector", "wait 0.5", "OnSelectRoom 0", "wait 1.5", "OnSwitchLobby", "wait 1.5");
		Assert.Equal("Lobby2Video", Texture(lobby));
	}

	[Fact]
	public void HelpOpensClosesAndStartsTheTutorial () {
		LobbyViewController lobby = InLobby();
		Do("OnToggleMenu", "wait 0.5", "OnSelectHelp", "wait 0.5");
		Assert.True(lobby.helpUI.activeSelf);
		Assert.False(lobby.lobbyUI.activeSelf || lobby.menuButtons.activeSelf);
		Do("OnCloseHelp", "wait 0.5");
		Assert.True(lobby.lobbyUI.activeSelf && lobby.menuButtons.activeSelf);
		Do("OnSelectHelp", "wait 0.5", "OnStartTutorialFromHelp", "wait 0.5");
		Assert.True(lobby.onboardingStep1.activeSelf);
		Assert.False(lobby.helpUI.activeSelf);
	}

	[Fact]
	public void RequestsDuringTransitionsOrAwayFromTheLobbyAreDropped () {
		LobbyViewController lobby = Lobby();
		// The tap comes during onboarding step 1 and opens no menu.
		Do("wait 1.1", "OnSkipWelcomeScreen", "wait 0.5", "trigger", "wait 0.5");
		Assert.False(lobby.menuButtons.activeSelf);
		// Help is requested in the same frame that the room selector opens, and room 1 is selected
		// 0.2 s later. Neither request takes effect.
		Do("OnTopButtonTapped", "wait 0.5", "OpenRoomSelector", "OnSelectHelp", "wait 0.2", "OnSelectRoom 1", "wait 1");
		Assert.False(lobby.helpUI.activeSelf);
		Assert.True(lobby.roomSelector.activeSelf);
		Assert.Equal("Lobby1Video", Texture(lobby));
	}

	[Fact]
	public void BackKeyInTheLobbyReturnsToTheIntro () {
		Lobby();
		Do("key Escape");
		Assert.Equal("Onboarding", SceneManager.activeScene);
	}

	[Fact]
	public void FaceCameraTurnsAboutYOnlyThenHalfAround () {
		Vector3 turned = Lobby(true).waitingToBeginInstructions.transform.eulerAngles;
		Assert.Equal(0, turned.x, 2);
		// The instructions sit at (1, -0.5, 2) with the camera at the origin, so their yaw is
		// atan2(1, 2), about 26.57 degrees, with no pitch or roll.
		Assert.Equal(Math.Atan2(1, 2) * Mathf.Rad2Deg, turned.y, 2);
		Assert.Equal(0, turned.z, 2);
	}

	[Fact]
	public void ComponentInChildrenSkipsTheObjectItself () {
		LobbyViewController lobby = Lobby();
		Assert.Same(lobby.roomButtonDistribution, LobbyViewController.GetComponentInChildrenNotInSelf<DistributeHotelRoomButtons>(lobby.roomSelector));
		// RoomButtons has the component itself but no child that does, so the search gives null.
		Assert.Null(LobbyViewController.GetComponentInChildrenNotInSelf<DistributeHotelRoomButtons>(lobby.roomButtonDistribution.gameObject));
	}
}
