/*
 * Once at start, yaws this object so its forward points horizontally away from traget.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {
				
	public Transform traget;
		
		void Start () {
			
		Vector3 diff = traget.transform.position - transform.position;
		// Zeroing x and z leaves only the height difference; subtracting it gives a point level
		// with this object, so LookAt adds no pitch.
		diff.x = 0.0f;
		diff.z = 0.0f;
		transform.LookAt( traget.transform.position - diff);
		transform.Rotate(0.0f,  180, 0.0f);
		
		}
	}
