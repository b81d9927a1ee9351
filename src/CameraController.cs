/*
 * Runs a VR ship viewer. Each frame it reads controller state from the ViveController singleton,
 * sets the near clip plane from the distance to the ship group, and lets a trigger grab the group.
 * The application menu button toggles a 500x "actual size" mode, and a touchpad click starts a
 * warp. The Warp coroutine flies the group forward while stretching and shrinking it, dims and
 * restores the warp glow, and flashes a lens flare. It then switches which ship layer the main
 * camera renders and flies the group back in. activeLayer is the state shared by Warp and
 * PlaySound, and isWarping makes Update skip all controller handling until the warp ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VR;

public class CameraController : MonoBehaviour {
	[SerializeField] private Transform[] ships;
	/// <summary>
	/// Root transform of every ship; it is moved, scaled, rotated and reparented to a controller by
	/// the code below.
	/// </summary>
	[SerializeField] private Transform allShips;
	[SerializeField] private float warpDuration = 1.5f; // Time to warp to the next galleon
	[SerializeField] private float warpStretch = 200.0f; // Scale the ship during warp along-axis
	[SerializeField] private float warpDistance = 120.0f; // Amount of space to warp through
    public AudioSource sound1701;
    public AudioSource sound1701Bridge;
    public AudioSource sound1701D;
    public AudioSource sound1701DBridge;
    public AudioSource sound1701JJ;
    public AudioSource soundWarpFlash;
    public AudioSource soundWarpOut;

    private bool isActualSize;
    private bool isWarping;
    private Vector3 startPos;
    private Vector3 startScale;
    /// <summary>
    /// Ship index from 0 to lastLayer; the camera renders layer 8 + activeLayer and PlaySound picks
    /// audio from it. It starts at 1, which is why Awake plays sound1701 and sound1701Bridge, the
    /// pair PlaySound chooses for index 1.
    /// </summary>
    private int activeLayer = 1;
    /// <summary>
    /// Highest valid value of activeLayer: layers 0 to 7 inclusive are cycled, one for each
    /// of the eight ships.
    /// </summary>
    private int lastLayer = 7;
    /// <summary>
    /// Set to 1 at full trigger pull and 0.5 otherwise, then multiplied by the pull amount again
    /// when moving.
    /// </summary>
    private float movementRate;
    private float distance;
    private Transform stars;
    /// <summary>
    /// Holds the most recent allShips positions; PrepareThrow caps it at throwVectorCount entries
    /// and Throw empties it.
    /// </summary>
    private Queue throwVectors;
    private int throwVectorCount = 5;

    // Use this for initialization
    private void Awake() {
		InputTracking.Recenter(); // Reset the tracking
		throwVectors = new Queue();
		// These two sounds match the starting activeLayer of 1, so the audio agrees with the first
		// ship before any warp has called PlaySound.
		sound1701.Play();
		sound1701Bridge.Play();
		// The scene needs an active object named "Stars", or reading .transform here throws.
		stars = GameObject.Find( "Stars" ).transform;
		VRSettings.renderScale = 2.0f; // Improve Rift rendering
	}

	// Update is called once per frame
	private void Update() {
		if ( Input.GetKeyDown( KeyCode.P ) ) {
			StartCoroutine( TakeScreenshot() );
		}

        // Near clip plane by distance. For example, 200 units away gives 1, 5 units gives 0.01,
        // and 50 gives 0.1, so close-up views keep nearby geometry and far views keep more depth
        // precision.
        distance = Vector3.Distance(transform.position, allShips.position);
        if (distance > 160f)
        {
            Camera.main.nearClipPlane = 1f;
        }
        else if (distance < 10f)
        {
            Camera.main.nearClipPlane = 0.01f;
        }
        else
        {
            Camera.main.nearClipPlane = 0.1f;
        }
        // While a warp is running, all controller input below is ignored; only the Orientation and
        // Cancel buttons further down still work.
        if (isWarping == false)
        {
            // A null parent means no controller is holding the group, so the stars follow it and
            // the group eases back upright. The 0.01 blend is applied once per frame, so the
            // easing speed depends on frame rate.
            if (allShips.parent == null)
            {
                stars.position = allShips.position;
                Vector3 angles = allShips.rotation.eulerAngles;
                angles.z = 0f;
                stars.localRotation = Quaternion.Slerp(stars.localRotation, Quaternion.Euler(angles), 0.01f);
                allShips.rotation = Quaternion.Slerp(allShips.rotation, Quaternion.Euler(0f, allShips.rotation.eulerAngles.y, 0f), 0.01f);

                // Clicking the right half of the touchpad (x > 0) warps forward, and anything
                // else, including x of exactly 0, warps backward.
                if (ViveController.Instance.LeftTouchpadClickDown)
                {
                    if (ViveController.Instance.LeftTouchpadAxis.x > 0f)
                    {
                        StartCoroutine(Warp(true));
                    }
                    else
                    {
                        StartCoroutine(Warp(false));
                    }
                }
                if (ViveController.Instance.RightTouchpadClickDown)
                {
                    if (ViveController.Instance.RightTouchpadAxis.x > 0f)
                    {
                        StartCoroutine(Warp(true));
                    }
                    else
                    {
                        StartCoroutine(Warp(false));
                    }
                }
            }
            // In actual-size mode the triggers fly the camera along the controller's forward. For
            // example, a pull of 0.6 gives 0.6 * 0.5 = 0.3 units per frame, and a full pull of 1
            // gives 1.
            if (isActualSize)
            {
                if (ViveController.Instance.LeftTriggerAxis.x > 0f)
                {
                    if (ViveController.Instance.LeftTriggerAxis.x == 1f)
                    {
                        movementRate = 1f;
                    }
                    else
                    {
                        movementRate = 0.5f;
                    }
                    transform.Translate(ViveController.Instance.Left.forward * ViveController.Instance.LeftTriggerAxis.x * movementRate);
                }
                if (ViveController.Instance.RightTriggerAxis.x > 0f)
                {
                    if (ViveController.Instance.RightTriggerAxis.x == 1f)
                    {
                        movementRate = 1f;
                    }
                    else
                    {
                        movementRate = 0.5f;
                    }
                    transform.Translate(ViveController.Instance.Right.forward * ViveController.Instance.RightTriggerAxis.x * movementRate);
                }
            }
            else
            {
                // In miniature mode a trigger hides that controller's "Model" and "Labels"
                // children and parents the group to it, so the group follows the hand. Both
                // children must exist, or FindChild returns null and the call throws.
                if (ViveController.Instance.RightTriggerDown)
                {
                    ViveController.Instance.Right.FindChild("Model").gameObject.SetActive(false);
                    ViveController.Instance.Right.FindChild("Labels").gameObject.SetActive(false);
                    allShips.parent = ViveController.Instance.Right;
                }
                if (ViveController.Instance.LeftTriggerDown)
                {
                    ViveController.Instance.Left.FindChild("Model").gameObject.SetActive(false);
                    ViveController.Instance.Left.FindChild("Labels").gameObject.SetActive(false);
                    allShips.parent = ViveController.Instance.Left;
                }
                // Releasing either trigger shows both controllers again and drops the group, which
                // then lets the upright easing above run.
                if (ViveController.Instance.RightTriggerUp || ViveController.Instance.LeftTriggerUp)
                {
                    ViveController.Instance.Right.FindChild("Model").gameObject.SetActive(true);
                    ViveController.Instance.Right.FindChild("Labels").gameObject.SetActive(true);
                    ViveController.Instance.Left.FindChild("Model").gameObject.SetActive(true);
                    ViveController.Instance.Left.FindChild("Labels").gameObject.SetActive(true);
                    allShips.parent = null;
                }
            }
            // Scaling the offset from the camera and the size by the same factor keeps the group
            // at the same apparent size and direction. For example, a group 2 units away ends up
            // 1000 units away at 500x scale. Audio max distances and light ranges are scaled with
            // it so falloff stays matched.
            if (ViveController.Instance.LeftApplicationMenuDown || ViveController.Instance.RightApplicationMenuDown)
            {
                isActualSize = !isActualSize;
                if (isActualSize)
                {
                    allShips.position = Camera.main.transform.position + (allShips.position - Camera.main.transform.position) * 500f;
                    allShips.localScale *= 500f;
                    sound1701.maxDistance *= 500f;
                    sound1701Bridge.maxDistance *= 500f;
                    sound1701D.maxDistance *= 500f;
                    sound1701DBridge.maxDistance *= 500f;
                    sound1701JJ.maxDistance *= 500f;
                    // The lights of every ship are rescaled, so a ship warped to later has the
                    // same range as the one shown now.
                    foreach (Light light in allShips.GetComponentsInChildren<Light>())
                    {
                        light.range *= 500f;
                    }
                }
                else
                {
                    // Reverses the 500x change exactly; the mode flag was already flipped above.
                    allShips.position = Camera.main.transform.position + (allShips.position - Camera.main.transform.position) / 500f;
                    allShips.localScale /= 500f;
                    sound1701.maxDistance /= 500f;
                    sound1701Bridge.maxDistance /= 500f;
                    sound1701D.maxDistance /= 500f;
                    sound1701DBridge.maxDistance /= 500f;
                    sound1701JJ.maxDistance /= 500f;
                    foreach (Light light in allShips.GetComponentsInChildren<Light>())
                    {
                        light.range /= 500f;
                    }
                }
            }
        }
        if (Input.GetButtonDown("Orientation"))
        {
            InputTracking.Recenter();
        }
        if (Input.GetButtonDown("Cancel"))
        {
            Application.Quit();
        }
    }

    // === COROUTINES ====================================
    private IEnumerator Warp( bool isForward ) {
        // Set before the first yield, so Update sees it from the next frame on; it is cleared only
        // at the end of the coroutine.
        isWarping = true;
        // Kept so the new ship can be placed where the old one was after the layer switch.
        startPos = allShips.localPosition;
        startScale = allShips.localScale;

        soundWarpOut.Play();

        float t = 0.0f;
        float smoothLerp = 0.0f;
        // The distance travelled is warpDistance along the group's forward, times 500 in
        // actual-size mode to match the scale: 120 becomes 60000.
        Vector3 endPos = allShips.position;
        if (isActualSize)
        {
            endPos += allShips.forward * warpDistance * 500f; // Go through the ship
        }
        else
        {
            endPos += allShips.forward * warpDistance; // Go through the ship
        }
				Vector3 shrinkScale = allShips.localScale * 0.05f;

				// Stretch out the ship
				Vector3 stretchScale = allShips.localScale;
				// The stretch factor drops by 5 per layer index: index 1 gives 195x along z, and
				// index 7 gives 165x.
				stretchScale.z *= warpStretch - activeLayer * 5;

        // Get a list of the ship's glowing materials, and lower them while we're prepping to let out the ship
        List<Material> materials = getGlowMaterials(allShips);

        // Original gains, index-matched to materials, so the glow can be put back once the fly-out
        // ends.
        List<float> gains = new List<float>();
        for (int i = 0; i < materials.Count; i++)
        {
            gains.Add(materials[i].GetFloat("_EmissionGain"));
			}

        // First wait for a little light from the gondola
        while ( t <= 1f ) {
            // About 0.8 s at timeScale 1. t can pass 1 on the last step, but Mathf.Lerp clamps it,
            // so the gain stops at 0.6.
            t += Time.deltaTime / ( 0.8f / Time.timeScale );
            for( int i = 0; i < materials.Count; i++ ) {
                materials[i].SetFloat( "_EmissionGain", Mathf.Lerp( gains[i], 0.6f, t ) ); // Lerp from current gain to nacelle glow gain, over 0.8 seconds
            }
            yield return null;
        }

        // Do scaling
        t = 0.0f;
        // Fly-out phase: ship sounds rise in pitch from 1 toward 9 while the group moves to
        // endPos.
        bool isShrinking = false;
        float startShrink = 0.0f;
        float shrinkLerp = 0.0f;
        while ( t <= 1f ) {
            t += Time.deltaTime / ( warpDuration / Time.timeScale );
            sound1701.pitch = 1f + t * 8f;
            sound1701D.pitch = 1f + t * 8f;
            sound1701JJ.pitch = 1f + t * 8f;
            // This curve starts slowly and speeds up; at t = 0.5 it gives about 0.29.
            smoothLerp = 1f - Mathf.Cos( t * Mathf.PI * 0.5f ); // Input goes from 0 to 1, and then outputs from 0 to 1 in an ease-in-out fashion
            allShips.localPosition = Vector3.Lerp( startPos, endPos, smoothLerp );
            // Once t passes 0.4, the current stretched scale becomes the start of the shrink.
            // shrinkLerp runs over the remaining share of warpDuration: with startShrink 0.41 and
            // a 1.5 s duration, that is 0.59 * 1.5, about 0.89 s.
            if ( t > 0.4f && isShrinking == false ) {
                isShrinking = true;
                stretchScale = allShips.localScale;
                startShrink = t;
            }
            if ( isShrinking == false ) {
                allShips.localScale = Vector3.Lerp( startScale, stretchScale, smoothLerp );
            } else {
                shrinkLerp += Time.deltaTime / ( ( warpDuration * ( 1f - startShrink ) ) / Time.timeScale );
                allShips.localScale = Vector3.Lerp( stretchScale, shrinkScale, shrinkLerp );
            }
            yield return null;
        }

        // Restore the nacelle glow
        for( int i = 0; i < materials.Count; i++ ) {
            materials[i].SetFloat( "_EmissionGain", gains[i] );
        }

        // Play a lens flare
        LensFlare flare = allShips.GetComponentInChildren<LensFlare>();
				// The group needs a LensFlare in its children, or flare is null. The flare rises
				// over warpDuration / 5 (0.3 s by default) along a sine to 0.8 brightness, then
				// falls to 0 over the same time.
				soundWarpFlash.Play();
        flare.enabled = true;
        t = 0.0f;
        while ( t <= 1f ) {
            t += Time.deltaTime / ( warpDuration / 5f / Time.timeScale );
            smoothLerp = Mathf.Sin( t * Mathf.PI * 0.5f );
            flare.brightness = smoothLerp * 0.8f; // Sin method because we get bright within a second
            yield return null;
        }
        t = 0.0f;
        while ( t <= 1f ) {
            t += Time.deltaTime / ( warpDuration / 5f / Time.timeScale );
            smoothLerp = 1f - Mathf.Cos( t * Mathf.PI * 0.5f );
            flare.brightness = ( 1f - smoothLerp ) * 0.8f; // Cosine method because it fades out over 4 seconds
            yield return null;
        }
        flare.enabled = false;

        // Switch the ships
        Camera.main.cullingMask = LayerMask.GetMask( "Default" );
        InputTracking.Recenter(); // Reset the tracking
        // The mask set just above leaves only the Default layer, so no ship is visible while the
        // flash sound plays out.
        while ( soundWarpFlash.isPlaying ) {
            yield return null;
        }

        t = 0.0f;

        // Restore scale after switching the ship
        allShips.localPosition = startPos;
        // The group goes back to its starting spot, and the fly-in starts warpDistance behind it
        // (times 500 in actual-size mode).
        endPos = allShips.position;
        if (isActualSize)
        {
            endPos += allShips.forward * -warpDistance * 500f;
        }
        else
        {
            endPos += allShips.forward * -warpDistance;
        }

        // Count up or down, looping around if necessary
        if ( isForward ) {
            // The index wraps around: forward from 7 goes to 0, and backward from 0 goes to 7.
            activeLayer++;
            if ( activeLayer > lastLayer ) {
                activeLayer = 0;
            }
        } else {
            activeLayer--;
            if ( activeLayer < 0 ) {
                activeLayer = lastLayer;
            }
        }

        // Show the correct ship
        Camera.main.cullingMask = LayerMask.GetMask( "Default" ) | ( 1 << ( 8 + activeLayer ) );
        // The mask set above adds layer 8 + activeLayer to Default (activeLayer 3 uses layer 11);
        // PlaySound then switches the audio to match that index.
        PlaySound();

        // Transition to the new ship
        while ( t <= 1f ) {
            // Fly-in phase: pitch falls from 9 back to 1, and position and scale ease out from the
            // behind-and-shrunk state to the saved start.
            t += Time.deltaTime / ( warpDuration / Time.timeScale );
            sound1701.pitch = 9f - t * 8f;
            sound1701D.pitch = 9f - t * 8f;
            sound1701JJ.pitch = 9f - t * 8f;
            smoothLerp = Mathf.Sin( t * Mathf.PI * 0.5f );
            allShips.localPosition = Vector3.Lerp( endPos, startPos, smoothLerp );
            allShips.localScale = Vector3.Lerp( shrinkScale, startScale, smoothLerp );
            yield return null;
        }
        // Update resumes controller handling from the next frame.
        isWarping = false;
    }

    private void PrepareThrow() {
        // Newest position goes in first, then the oldest is dropped, so at most throwVectorCount
        // (5) entries remain.
        throwVectors.Enqueue(allShips.position);
        if (throwVectors.Count > throwVectorCount) {
            throwVectors.Dequeue();
        }
    }

    private IEnumerator Throw() {
        // Does nothing when no samples are queued.
        if (throwVectors.Count > 0) {
            float t = 0f;
            float duration = 5f;
            Vector3 throwPath = (Vector3) throwVectors.Dequeue();
            float velocity = Vector3.Distance(allShips.position, throwPath);
            while (throwVectors.Count > 0) {
                // Empties the queue, summing every queued position into throwPath. The sum is
                // divided by throwVectorCount and added to allShips.position each frame for about
                // duration seconds.
                throwPath += (Vector3) throwVectors.Dequeue();
            }
            throwPath /= throwVectorCount;
            while (t <= 1f) {
                t += Time.deltaTime / (duration / Time.timeScale);
                allShips.position += throwPath;
                yield return null;
            }
        }
    }

    // === HELPER METHODS ================================
    /// <summary>
    /// Returns a list of materials containing the warp lighting of a ship, for use in manipulating their brightness (like, out into the warp field)
    /// </summary>
    /// <param name="obj">The root object for the ship</param>
    /// <returns>List of materials</returns>
    private List<Material> getGlowMaterials( Transform obj ) {
        // A null root gives an empty list, so callers' loops simply do nothing.
        List<Material> materials = new List<Material>();
        if ( obj == null ) {
            return materials;
        }

        // Find all renderers in the object and its child tree
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        for ( int i = 0; i < renderers.Length; i++ ) {

            // Check each material to see if it matches
            for ( int j = 0; j < renderers[i].materials.Length; j++ ) {
                // A material is picked when its name contains "warp" in any letter case and its
                // shader has _EmissionGain, so the Get and Set calls in Warp are valid.
                if ( renderers[i].materials[j].name.ToLower().Contains( "warp" ) && renderers[i].materials[j].HasProperty( "_EmissionGain" ) ) {
                    materials.Add( renderers[i].materials[j] );
                }
            }
        }
        return materials;
    }

    /// <summary>
    /// Plays the engine and bridge sounds that belong to the active ship.
    /// </summary>
    private void PlaySound() {
        // Indices 0 and 1 use sound1701, 2 to 6 use sound1701D, and 7 plays all three.
        if ( activeLayer < 2 ) {
            sound1701D.Stop();
            sound1701JJ.Stop();
            sound1701.Play();
        } else if ( activeLayer < 7 ) {
            sound1701.Stop();
            sound1701JJ.Stop();
            sound1701D.Play();
        } else {
            sound1701.Play();
            sound1701D.Play();
            sound1701JJ.Play();
        }

        // Bridge sounds are tied to single indices: index 1 gets sound1701Bridge and index 5 gets
        // sound1701DBridge. So index 5 plays sound1701D together with sound1701DBridge.
        if (activeLayer == 1) {
            sound1701Bridge.Play();
        } else {
            sound1701Bridge.Stop();
        }
        if (activeLayer == 5) {
            sound1701DBridge.Play();
        } else {
            sound1701DBridge.Stop();
        }
    }

    /// <summary>
    /// Renders the main camera into the next free numbered PNG file beside the data folder.
    /// </summary>
    private IEnumerator TakeScreenshot() {
        // The index is padded to three digits, so i = 7 gives "Enterprises 007.png".
        string fileFormat = "Enterprises {0:000}.png";
        int resWidth = Camera.main.pixelWidth;
        if (VRDevice.isPresent) resWidth *= 2;
        int resHeight = Camera.main.pixelHeight;
        // The first missing file from 1 to 999 is used; if all 999 exist, nothing is saved.
        for (int i = 1; i < 1000; i++) {
            string fileName = string.Format(fileFormat, i);
            if (!System.IO.File.Exists(Application.dataPath + "/../" + fileName)) {
                // The current setting is saved and restored after the file is written.
                bool isShowing = VRSettings.showDeviceView;
                VRSettings.showDeviceView = true;

                // Set up render texture
                RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
                Camera.main.targetTexture = rt;

                // Zoom in camera
                float originalFOV = Camera.main.fieldOfView;
                if (VRDevice.isPresent) {
                    // The field of view is only changed when a VR device is present, and the same
                    // check guards putting originalFOV back.
                    Camera.main.fieldOfView = 70f;
                }

                // Wait until next frame
                yield return null;
                // Capture waits until the end of the next frame so the target texture and
                // field-of-view changes are in effect.
                yield return new WaitForEndOfFrame();

                // Take picture
                Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                // Renders into rt, makes it active so ReadPixels reads from it, then clears both
                // before destroying it.
                Camera.main.Render();
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
                Camera.main.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);

                // Save the PNG
                byte[] bytes = screenShot.EncodeToPNG();
                System.IO.File.WriteAllBytes(Application.dataPath + "/../" + fileName, bytes);
                Destroy(screenShot);
                VRSettings.showDeviceView = isShowing;

                // Restore camera
                if (VRDevice.isPresent) {
                    Camera.main.fieldOfView = originalFOV;
                }
                // Stops after one file is written.
                yield break;
            }
        }
    }
}
