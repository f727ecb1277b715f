/*
 * Declares a component whose Update body is empty, so it has no per-frame effect.
 */
using UnityEngine;

public class DetectRotation : MonoBehaviour {

	void Update () {

	}
}
