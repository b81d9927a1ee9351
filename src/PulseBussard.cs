using UnityEngine;

/// <summary>
/// Pulses every emissive material between a low colour and its original emission colour while the
/// object is visible.
/// </summary>
public class PulseBussard : MonoBehaviour {
    private Material _material;
    private Material[] _materials;
    public Color _lowColor = new Color(.7f, .7f, .7f);
    private Color[] _highColors;
    private bool isVisible;
    private float level;
	
    // Use this for initalization
    private void Awake() {
        Material[] materials = GetComponent<Renderer>().materials;

        // Convert all materials that have emission properties into a list
        var materialsWithEmission = new System.Collections.Generic.List<Material>();
        var highColors = new System.Collections.Generic.List<Color>();

        // Loop through all materials, checking for emission
        for (int i = 0; i < materials.Length; i++) {
            if (materials[i].HasProperty("_EmissionColor")) {
                materialsWithEmission.Add(materials[i]);
                // Each original emission colour is stored at the same index as its material.
                highColors.Add(materials[i].GetColor("_EmissionColor"));

            }
        }

        // Convert the filtered list related back into an array
        _materials = materialsWithEmission.ToArray();
        _highColors = highColors.ToArray();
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
            // Sine from -1 to 1 with a period of about 0.47 seconds; Color.Lerp clamps negative
            // values, so the low colour holds for half of each cycle.
            level = Mathf.Sin(Time.timeSinceLevelLoad / 0.075f);
            for (int i = 0; i < _materials.Length; i++) {
                _materials[i].SetColor("_EmissionColor", Color.Lerp(_lowColor, _highColors[i], level));
            }
        }
    }
}
