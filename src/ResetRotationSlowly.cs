using UnityEngine;

public class ResetRotationSlowly : MonoBehaviour {
	
	// Update is called once per frame
	private void Update () {
        if (transform.parent == null) {
            // Eases pitch and roll to zero while keeping yaw, only when the object is not held.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, transform.rotation.eulerAngles.y, 0f), 0.05f);
        }
    }
}
