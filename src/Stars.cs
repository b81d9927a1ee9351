using UnityEngine;

public class Stars : MonoBehaviour {
    private Transform ships;
    
	// Use this for initialization
	private void Start () {
        ships = GameObject.Find("Ships").transform;
	}
	
	// Update is called once per frame
	private void Update () {
        // The stars follow the group's position only when it is free, but always ease toward its
        // rotation.
        if (ships.parent == null) {
            this.transform.position = ships.position;
        }
        this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, ships.rotation, 0.05f);
	}
}
