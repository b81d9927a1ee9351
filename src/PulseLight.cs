using UnityEngine;

/// <summary>
/// Blinks the emissive materials: on for the last 0.3 seconds of every two-second cycle, off
/// otherwise.
/// </summary>
public class PulseLight : MonoBehaviour {
    private Renderer _renderer;
    private Material _material;
    private Color _lowColor = Color.black;
    private Material[] _materials;
    private Color[] _highColors;
    private float t;
    private bool isVisible;
    private bool isOn = true;

    private void Awake() {
        _renderer = GetComponent<Renderer>();

        // Check to see if there is a renderer
        if (_renderer != null) {

            // Get all materials in the object
            Material[] materials = _renderer.materials;

            // Convert all materials that have emission properties into a list
            var materialsWithEmission = new System.Collections.Generic.List<Material>();
            var highColors = new System.Collections.Generic.List<Color>();

            // Loop through all materials, checking for emission
            for (int i = 0; i < materials.Length; i++) {
                if (materials[i].HasProperty("_EmissionColor")) {
                    materialsWithEmission.Add(materials[i]);
                    highColors.Add(materials[i].GetColor("_EmissionColor"));

                }
            }

            // Convert the filtered list related back into an array
            _materials = materialsWithEmission.ToArray();
            _highColors = highColors.ToArray();
        }
    }

    private void OnBecameVisible() {
        isVisible = true;
    }

    private void OnBecameInvisible() {
        isVisible = false;
    }

    // Update is called once per frame
    private void Update() {
        if (isVisible) {
            // t is the fraction of the current second plus 1 on even seconds, so it runs from 0 to
            // 2 over each two-second cycle.
            t = Time.timeSinceLevelLoad - (int) Time.timeSinceLevelLoad;
            if ((int) Time.timeSinceLevelLoad % 2 == 0) {
                t = t + 1;
            }
            if (t > 1.7f) {
                // isOn makes the colours change only at the switch, not every frame.
                if (isOn == false) {
                    for (int i = 0; i < _materials.Length; i++) {
                        _materials[i].SetColor("_EmissionColor", _highColors[i]);
                        isOn = true;
                    }
                }
            } else {
                if (isOn) {
                    for (int i = 0; i < _materials.Length; i++) {
                        _materials[i].SetColor("_EmissionColor", _lowColor);
                    }
                    isOn = false;
                }
            }
        }
    }
}
