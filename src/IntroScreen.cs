/*
 * Picks the player rig at startup. When SteamVR is running, the other rig and its objects are
 * destroyed and the SteamVR ones are enabled. Otherwise the reverse happens and isOculus is set.
 * Awake fades the view to black at once and Start fades it back in over 3 s, but FadeCamera only
 * fades when isOculus is false. DoViveTeleport moves vivePlayer so the camera ends up at a target.
 */
using System.Collections;
using UnityEngine;

public class IntroScreen : MonoBehaviour {
    [SerializeField] private GameObject introObject;
    [SerializeField] private Vector3 PlayerStartPosition;
    [SerializeField] private Vector3 PlayerStartRotation;
    [SerializeField] private Transform playerStartOculus;
    [SerializeField] private Transform playerStartVive;
    [SerializeField] private Transform playerIntroVive;
    [SerializeField] private GameObject oculusPlayer;
    [SerializeField] private GameObject vivePlayer;
    [SerializeField] private GameObject oculusObjects;
    [SerializeField] private GameObject viveObjects;
    [SerializeField] private GameObject controllerLabels;
    private bool isOculus;
    private GameObject labelLeft;
    private GameObject labelRight;
    
	// Use this for initialization
	private void Awake () {
        if (SteamVR.instance != null && SteamVR.enabled)
        {
            DestroyImmediate(oculusObjects);
            DestroyImmediate(oculusPlayer);
            // These objects are checked before use because they may be unassigned.
            if (vivePlayer)
            {
                vivePlayer.SetActive(true);
            }
            if (viveObjects)
            {
                viveObjects.SetActive(true);
            }
        }
        else {
            DestroyImmediate(viveObjects);
            DestroyImmediate(vivePlayer);
            oculusPlayer.SetActive(true);
            oculusObjects.SetActive(true);
            isOculus = true;
        }
        StartCoroutine(FadeCamera(true, 0f));
    }

    private void Start () {
        if (introObject) {
            introObject.SetActive(true);
        }
        StartCoroutine(FadeCamera(false, 3f));
    }

    private IEnumerator FadeCamera(bool isFadeOut, float duration) {
        if (!isOculus)
        {
            if (isFadeOut)
            {
                SteamVR_Fade.View(Color.black, duration);
            }
            else
            {
                SteamVR_Fade.View(Color.clear, duration);
            }
        }
        // Fires SteamVR_Fade above, then waits the fade time plus 0.1 s.
        yield return new WaitForSeconds(duration + 0.1f);
    }

    internal IEnumerator DoViveTeleport(Transform target, bool toGalleon) {
        yield return new WaitForEndOfFrame();

        Transform cam = Camera.main.transform;
        Transform player = vivePlayer.transform;

        // Putting the camera under the target and zeroing it moves the camera there, carrying the
        // player along as its child. The player is then reparented and the camera put back under
        // it, leaving the player offset so the camera sits on the target.
        cam.SetParent(target);
        player.SetParent(cam);
        cam.localPosition = Vector3.zero;
        cam.localRotation = Quaternion.identity;
        if (toGalleon) {
            player.SetParent(target.parent);
        } else {
            player.SetParent(null);
        }
        cam.SetParent(player);

        // Only the height comes from the target's local y. Outside galleon mode, pitch and roll
        // are also removed so the player stays level.
        player.localPosition = new Vector3(player.localPosition.x, target.localPosition.y, player.localPosition.z);
        if (!toGalleon) {
            player.localRotation = Quaternion.Euler(0f, player.localRotation.eulerAngles.y, 0f);
        }
    }
}
