using UnityEngine;

public class SpinCube : MonoBehaviour {

	public float speed = 10.0f;
	// Update is called once per frame
	void Update () {
		// Scaling by deltaTime makes speed degrees per second, e.g. 10 gives one full turn in 36
		// seconds.
		transform.Rotate(Vector3.up, speed * Time.deltaTime);
	}
}
