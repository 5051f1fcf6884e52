/*
 * Keeps one holder of a login flag alive across scene loads; later copies are destroyed
 * immediately in Awake.
 */
using UnityEngine;

public class GPSLogin : MonoBehaviour {

	public static GPSLogin instance;

	[SerializeField] bool isLogIn;

	void Awake () {
		MakeInstance();

	}

	void MakeInstance () {
	    if (instance == null) {
	        instance = this;
	        DontDestroyOnLoad(gameObject);
	    }
	    else {
	        DestroyImmediate(gameObject);
	    }
	}

	public bool GetIsGPSLogin () {
		return isLogIn;
	}
	public void SetIsGPSLogin (bool isLogin) {
		isLogIn = isLogin;
	}
}
