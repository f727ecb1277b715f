/*
 * Arranges this object's children on an arc around the world vertical axis, in two staggered rows,
 * and turns each to face the camera. Enabling the object animates the arc from 0 up to totalAngle
 * degrees over 0.35 seconds, and CloseSelector animates it back to 0. isAnimating is true while
 * either animation runs, so callers can ignore taps mid-animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class DistributeHotelRoomButtons : MonoBehaviour {

	public bool isAnimating;
	public float totalAngle = 140f;

	void Start () {
	}


	/// <summary>
	/// Stops the opening animation if it is still running, so only one coroutine writes child
	/// positions, then collapses the arc to 0 degrees over duration seconds.
	/// </summary>
	public void CloseSelector(float duration) {
		StopAllCoroutines();
		StartCoroutine(AnimatedDistribute(totalAngle, 0.0f, duration));
	}


	void OnEnable() {
		StartCoroutine(AnimatedDistribute(0.0f, totalAngle, 0.35f));
	}

	/// <summary>
	/// Advances timer by the fraction of duration elapsed each frame; timer can pass 1 on the last
	/// frame, but SmoothStep clamps, so the final layout lands exactly on toAngle.
	/// </summary>
	IEnumerator AnimatedDistribute(float fromAngle, float toAngle, float duration) {

		Debug.Log("Room Distribute Start!");

		isAnimating = true;

		float timer = 0.0f;

		while (timer <= 1.0f) {

			timer += Time.deltaTime / duration;

			float angle = Mathf.SmoothStep(fromAngle, toAngle, timer);

			DistributeTwoRows (angle);

			yield return null;

		}

		isAnimating = false;

		Debug.Log("Room Distribute End!");

	}

	/// <summary>
	/// The parameter hides the totalAngle field, so the arc width comes from the caller. Children
	/// are taken in hierarchy order: the first half, rounded up, form the top row 0.2 above, the
	/// rest the bottom row 0.2 below. With 5 children and 140 degrees, increment is 46.67, the top
	/// row sits at -46.67, 0 and 46.67 degrees and the bottom row at -23.33 and 23.33, in the gaps.
	/// </summary>
	void DistributeTwoRows (float totalAngle) {
		
		float topRowCount = Mathf.Ceil(transform.childCount/2.0f);
		float bottomRowCount = Mathf.Floor(transform.childCount/2.0f); 
		float increment = totalAngle/topRowCount;

		// An odd child count makes the top row one longer; shifting it by half a step centres it
		// over the bottom row.
		float topRowOffset = bottomRowCount < topRowCount ? increment * 0.5f : 0.0f;

		int i = 0;
		Vector3 axis = transform.position;

		Transform camTransform = Camera.main.transform;

		foreach (Transform child in transform) {

			float yAngle = 0.0f;
			Vector3 yOffset = Vector3.zero;

			if(i<topRowCount) {
				yAngle = -(totalAngle * 0.50f) + (increment * i) + topRowOffset;
				yOffset = new Vector3(0, 0.2f, 0);
			}
			else {
				yAngle = -(totalAngle * 0.50f) + (increment * (i-topRowCount)) + increment;
				yOffset = new Vector3(0, -0.2f, 0);
			}
				
			Quaternion yRot = Quaternion.AngleAxis(yAngle , Vector3.up);
			// Rotating the parent's world position about the world up axis through the origin
			// keeps every child at the same horizontal distance from the origin.
			Vector3 rotatedPos = yRot * axis;
			child.position = rotatedPos+yOffset;
	
			child.LookAt(camTransform.position);
			// LookAt points the child's forward at the camera; the half turn about its own up axis
			// points forward away from the camera instead.
			child.RotateAround(child.position, child.up, 180);
			i++;
		}
	}

	/// <summary>
	/// Places all children on a single row, evenly spaced from -angle/2 in steps of
	/// angle/childCount, so the last child sits one step short of +angle/2.
	/// </summary>
	void Distribute (float angle) {

		// get the spacing angle 
		float spacingAngle = angle / transform.childCount;

		// start position is half the angle
		// so they distribute from left to right
		float startPosAngle = -angle / 2.0f;

		Transform camTransform = Camera.main.transform;
		Vector3 axis = transform.position;

		// loop through all children
		foreach (Transform child in transform) {

			Quaternion q = Quaternion.AngleAxis(startPosAngle, Vector3.up);
			Vector3 newPosition = q * axis;


			child.position = newPosition;

			child.LookAt(camTransform.position);
			child.RotateAround(child.position, child.up, 180);

			// increment angle
			startPosAngle += spacingAngle;

		}

	}

}
