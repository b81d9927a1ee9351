using UnityEngine;

/// <summary>
/// Applies a simple set rotation to an object every frame, preferably for in VR environments
/// </summary>
public class Rotate : MonoBehaviour {
    /// <summary>
    /// Degrees added each frame, so the speed depends on the frame rate.
    /// </summary>
    public Vector3 vector = new Vector3(0f, 0f, 5f);

    // Update is called once per frame
    private void Update () {
        this.transform.Rotate(this.vector);
    }
}
