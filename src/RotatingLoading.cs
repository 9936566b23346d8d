using UnityEngine;

public class RotatingLoading : MonoBehaviour {
	public float RotationSpeed = 10f;

	// Update is called once per frame
	void Update () {
		transform.Rotate(Vector3.forward * Time.smoothDeltaTime * RotationSpeed);
	}
}
