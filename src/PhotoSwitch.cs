/*
 * Changes what the sphere around the camera shows. Every switch runs Show as a coroutine: it may
 * first fade the material's alpha to 0, then stops a playing video and puts on the new texture. It
 * starts that texture if it is a video, then fades back to 1. isFading stays true from the start
 * of Show to its end, and currentLobby picks both the lobby video and its logo.
 */
using UnityEngine;
using System.Collections;

public class PhotoSwitch : MonoBehaviour {

	// Inside-out sphere around the camera that shows the surroundings.
	public MeshRenderer sphere;

	public MovieTexture[] lobbyVideos;
	public Sprite[] lobbyLogos;
	public Texture[] roomTextures;

	public float fadeDuration = 0.5f;

	public bool isFading;

	int currentLobby;

	public void FadeInLobbyVideo () {
		StartCoroutine(Show(lobbyVideos[currentLobby], false));
	}

	/// <summary>
	/// From a lobby on to the next one; from a room back to the current lobby.
	/// </summary>
	public void SwitchToLobbyVideo (bool showingLobby) {

		if (showingLobby) {
			// Wraps around: with two lobbies, 1 goes to (1 + 1) % 2 = 0.
			currentLobby = (currentLobby + 1) % lobbyVideos.Length;
		}

		StartCoroutine(Show(lobbyVideos[currentLobby], true));
	}

	public void SwitchToRoomTexture (int index) {
		StartCoroutine(Show(roomTextures[index], true));
	}

	public Sprite LobbyLogo (bool next) {
		return lobbyLogos[next ? (currentLobby + 1) % lobbyLogos.Length : currentLobby];
	}

	IEnumerator Show (Texture texture, bool fadeOut) {

		isFading = true;

		if (fadeOut) {
			yield return StartCoroutine(Fade(1.0f, 0.0f));
		}

		MovieTexture playing = sphere.material.mainTexture as MovieTexture;
		if (playing != null) playing.Stop();

		sphere.material.mainTexture = texture;

		MovieTexture movie = texture as MovieTexture;
		if (movie != null) movie.Play();

		yield return StartCoroutine(Fade(0.0f, 1.0f));

		isFading = false;

	}

	IEnumerator Fade (float from, float to) {

		float timer = 0.0f;

		while (timer <= 1.0f) {

			// A full fade takes fadeDuration seconds. The last step overshoots 1, but Lerp clamps
			// it, so alpha ends exactly at the target.
			timer += Time.deltaTime / fadeDuration;

			Color color = sphere.material.color;
			color.a = Mathf.Lerp(from, to, timer);
			sphere.material.color = color;

			yield return null;

		}

	}

}
