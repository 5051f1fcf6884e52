using UnityEngine;

public class FrontWheel : MonoBehaviour {

	void Start () {
	
	}
	
	// Update is called once per frame
	void  Update(){
		// Zeroes only the quaternion z component, every frame.
		Quaternion frontWheels = gameObject.transform.rotation;
	    frontWheels.z = 0f;
	    gameObject.transform.rotation = frontWheels;
	}
}
