/*
 * Drives the player's car. Each physics step it moves the road toward the car by the current
 * speed, slides the car sideways by its tilt and, during play, raises the speed through gear steps
 * toward a maximum that depends on the scene. Steering input arrives through public calls from
 * on-screen buttons and pressure readings. These set flags that FixedUpdate reads through
 * MoveThePlayerMobile. Update animates the wheels and, in the wall-tap stage, raycasts ahead to
 * stop the car, while coroutines run the 360 spin and the moves to and from the wall. Trigger and
 * collision callbacks send pickups, scoring and crashes to GameManager, whose instance must exist
 * before Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class CarControllerMobile : MonoBehaviour {

	/// <summary>
	/// Set in Awake by the first instance; later instances leave it as is, and the button scripts
	/// reach the car only through it.
	/// </summary>
	public static CarControllerMobile instance;
	Transform road;
	private float metersPassed;
    /// <summary>
    /// Assigned the car's own transform in Start, so moving the platform moves the car itself.
    /// </summary>
    Transform sidewayPlatform;
    /// <summary>
    /// Scratch copy of the local position that MoveLeft and MoveRight edit and then write back.
    /// </summary>
    Vector3 sidewayPlayformPosition;
    BoxCollider carCollider;
	/// <summary>
	/// Captured in Start; LateUpdate keeps its y and z, and TranslateFromWall brings the camera
	/// back to it.
	/// </summary>
	Vector3 cameraPosition;
	[SerializeField] Transform propeller;
	[SerializeField] Transform[] frontWheels;
	[SerializeField] Transform chassis;
	[SerializeField] Transform[] wheels;
	[SerializeField] Transform[] smokes;
	/// <summary>
	/// Inspector values are replaced in Start: 0.9 and 1.9 in the Rally scene, 0.5 and 1.5
	/// elsewhere.
	/// </summary>
	[SerializeField] float carSpeed;
	[SerializeField] float maxSpeed;
	/// <summary>
	/// Sideways step per physics step while steering; starts at startSpeed / 3 and
	/// CalculateTurnSpeed lowers it by pressure.
	/// </summary>
	private float turnSpeed;
	/// <summary>
	/// Change in carRotation.y per steering step, fixed in Start at a tenth of the starting
	/// turnSpeed.
	/// </summary>
	private float rotateSpeed;
	private float startSpeed;
	private float acceleration;
	/// <summary>
	/// Runs from 1 to 6; each increase marks one shift in MoveThePlayerMobile.
	/// </summary>
	private float gear;
	private bool isShifting;
	private bool back;
	private bool isLockWheels;
	private bool tougeScene, rallyScene, skyRocksScene;

	/// <summary>
	/// The car's local rotation, whose raw quaternion y component is edited directly as a steering
	/// tilt. It is clamped to ±0.2 while steering and ±0.5 on the way to the wall, and it also
	/// scales the sideways drift in FixedUpdate.
	/// </summary>
	Quaternion carRotation;
	Quaternion fWheelsAngle;
	Quaternion smokeRotation;
    /// <summary>
    /// Extra front-wheel turn. FixedUpdate resets it to 0, then MoveLeft or MoveRight sets it to
    /// +0.01 or -0.01, so the wheel animation in Update sees which way the player is steering.
    /// </summary>
    private float wAngleCorrection;
    /// <summary>
    /// When false, FixedUpdate skips sideways movement and acceleration. It is cleared during the
    /// 360 spin, the wall approach and the wall stop, and set again when the spin or the return
    /// from the wall finishes.
    /// </summary>
    [SerializeField] bool  isMayMove;
    private float roadBorder = 7.4f,
    								leftBorder = 11.9f,
    								rightBorder = -11.25f;
    /// <summary>
    /// Recomputed every wall-tap frame in Update, so its inspector value is overwritten before any
    /// raycast.
    /// </summary>
    [SerializeField] private Vector3 rayOrigin;

	[SerializeField] private GameObject shieldEffect;

	[SerializeField] private GameObject[] exhaustFlameFx;

	[SerializeField] private AudioClip turboBlow;

	
	public EngineType engineType;

    void Awake () {
        if (instance == null) {
            instance = this;
        }
        // A car that starts disabled reads no scene flags and registers no smoke or exhaust
        // handlers. The removals in OnDisable are still harmless, since removing a handler that
        // was never added has no effect.
        if (this.enabled) {
            tougeScene = SceneManager.GetActiveScene().name == Levels.Touge.ToString();
    		rallyScene = SceneManager.GetActiveScene().name == Levels.Rally.ToString();
            skyRocksScene = SceneManager.GetActiveScene().name == Levels.SkyRocks.ToString();

            GameManager.instance.OnActivateSmokes += ActivateSmokes;
            // ActivateSmokes toggles rather than sets, so in Touge and Rally this flips every
            // smoke object's state and switches the first one, which is active, off.
            if (tougeScene || rallyScene) {
                if (smokes[0].gameObject.activeInHierarchy) {
                    ActivateSmokes();
                }
            }
            GameManager.instance.OnActivateExhaust += ActivateExhaustFlames;
            GameManager.instance.OnDeactivateExhaust += DeactivateExhaustFlames;
            SoundManager.instance.SetEngineType(engineType);
        }
    }

	void Start () {
		// Needs an object tagged MainRoad. Forward motion is shown by translating this road, not
		// the car.
		road = GameObject.FindGameObjectWithTag("MainRoad").GetComponent<Transform>();
        carCollider = gameObject.GetComponent<BoxCollider>();
        sidewayPlatform = transform;
        sidewayPlayformPosition = sidewayPlatform.localPosition;
        carRotation = transform.localRotation;
        if (rallyScene) {
	        carSpeed = 0.9f ;
	        maxSpeed = 1.9f;
        }
        else {
        	carSpeed = 0.5f;
	        maxSpeed = 1.5f;
        }
		// startSpeed keeps the base speed, which the gear thresholds and the pressure-based turn
		// rates are measured from.
		startSpeed = carSpeed;
        turnSpeed = carSpeed / 3;
        rotateSpeed = turnSpeed / 10;
        wAngleCorrection = 0f;
        // First gear adds a thousandth of the speed range per physics step. Both scenes have a
        // range of 1.0, so the rate is 0.001.
        acceleration = (maxSpeed - carSpeed) * 0.001f;
        gear = 1f;
        isMayMove = true; 
        cameraPosition = Camera.main.transform.position;
        isLockWheels = false;
        // Runs here and again whenever GameManager raises OnCheckShield, which is subscribed in
        // OnEnable.
        CheckShield();
        SoundManager.instance.SetAccelerationPitch(maxSpeed, carSpeed, acceleration, 0);
    }

    void CheckShield() {
        // Shows the shield if one is owned permanently, or if a temporary one is active and the
        // scene is not Rally. It only turns the shield on.
        if (PlayerPrefs.GetInt("Has Shield") == 1 || (PlayerPrefs.GetInt("Temp Shield") == 1 && !rallyScene)) {
            shieldEffect.SetActive(true);
            GameManager.instance.SetHasShield(true);
        }
    }

    void OnEnable() {
        // OnEnable runs before Start, so GameManager.instance must already exist whenever the car
        // is enabled.
        GameManager.instance.OnCheckShield += CheckShield;
    }

    void OnDisable() {
        GameManager.instance.OnActivateSmokes -= ActivateSmokes;
        GameManager.instance.OnActivateExhaust -= ActivateExhaustFlames;
        GameManager.instance.OnDeactivateExhaust -= DeactivateExhaustFlames;
        GameManager.instance.OnCheckShield -= CheckShield;
    }

    /// <summary>
    /// Speeds are per physics step, not scaled by time, so with a 0.02 s fixed step a carSpeed of
    /// 1.5 moves the road 75 units a second.
    /// </summary>
    void FixedUpdate () {
    	// Runs only when wheels are assigned; it zeroes the world z component of each front
    	// wheel's rotation every physics step.
    	if (wheels.Length != 0) {
    		foreach (var wheel in frontWheels) {
	            fWheelsAngle = wheel.rotation;
	            fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -50f, 50);
	            fWheelsAngle.z = 0;
	            wheel.rotation = fWheelsAngle;
	        }
    	}
    	if (GameManager.instance.IsGameStarted()) {
            road.Translate(0, 0, carSpeed);
            if (isMayMove) {
            	if (!GameManager.instance.IsWallTap()) {
		            // Sideways drift follows the tilt. At carSpeed 1.0 and carRotation.y 0.2 the
		            // car slides 0.2 units along its local x each step, on top of any MoveLeft or
		            // MoveRight step.
		            sidewayPlatform.Translate(carSpeed * carRotation.y, 0, 0);
		            wAngleCorrection = 0;
		            MoveThePlayerMobile();
		        }
		        else {
		        	sidewayPlatform.Translate(carSpeed * carRotation.y, 0, 0);
		            wAngleCorrection = 0;
		            MoveThePlayerMobile();
		        	if (GameManager.instance.IsWallTapFinished()) {
		        	}
		        }
            }

	        metersPassed = road.position.z;
        }
        else if (!tougeScene && !rallyScene) {
        	road.Translate(0, 0, 0.2f);
        }
        // Each smoke takes the car's tilt with y negated, mirroring the steering.
        for (int i = 0; i < smokes.Length; i++) {
        	smokeRotation = carRotation;
            smokeRotation.y = -carRotation.y;
            smokes[i].localRotation = smokeRotation;
        }
    }

    void MoveThePlayerMobile () {
	    if (moveLeft) {
	        MoveLeft();
	    }
	    if (moveRight) {
	        MoveRight();
	    }
	    if (carSpeed < maxSpeed) {
	        // Shifts when the remaining gap to maxSpeed falls below (6 - gear) / 6 of the full
	        // range. In Rally, gear 1 shifts once carSpeed passes 1.9 - 0.833 = 1.067 and gear 2
	        // past 1.233. At gear 6 the bound is 0, so the gear stops at 6.
	        if (maxSpeed - carSpeed < (maxSpeed - startSpeed) * ((6 - gear) / 6)) {
	            // The new rate averages the old rate with a thousandth of the remaining gap. After
	            // the first Rally shift this gives about (0.001 + 0.00083) / 2 ≈ 0.00092, so each
	            // gear accelerates more gently.
	            acceleration = (acceleration + (maxSpeed - carSpeed) * 0.001f) / 2;
	            isShifting = true;
	            gear++;
			    SoundManager.instance.PlayButtonSound(turboBlow);
			    SoundManager.instance.PlayExhaustSound();
			    // Switching the flames off and on restarts them on each shift.
			    DeactivateExhaustFlames();
			    ActivateExhaustFlames();
			    SoundManager.instance.SetAccelerationPitch(maxSpeed, startSpeed, acceleration, 0.01f);
	            if (gear == 6) {
				    SoundManager.instance.AccelerationLoop();
	            }
	        }
	        // carSpeed can end up to one step above maxSpeed; after that the else branch sets
	        // acceleration to 0.
	        carSpeed += acceleration;
	    }
	    else {
	        acceleration = 0f;
	    }
    }

    /// <summary>
    /// moveLeft and moveRight hold the active direction. The holding flags record buttons still
    /// pressed, so releasing one can hand control back to the other.
    /// </summary>
    bool moveLeft, moveRight;
    bool isLeftHolding, isRightHolding;
    float leftPressure, rightPressure;
    public void MovePlayerLeft() {
        // A new press wins: it clears the other direction but leaves that side's holding flag set
        // for the release logic.
        moveLeft = true;
        moveRight = false;
        isLeftHolding = true;
    }
    public void MovePlayerRight() {
        moveLeft = false;
        moveRight = true;
        isRightHolding = true;
    }
    public void StopMovingRight() {
    	moveRight = false;
        isRightHolding = false;
        // Releasing right while left is still held resumes the left turn; the stored pressure is
        // cleared either way.
        if (isLeftHolding) {
            moveLeft = true;
        }
    	rightPressure = 0;
    }
    public void StopMovingLeft() {
    	moveLeft = false;
        isLeftHolding = false;
        if (isRightHolding) {
            moveRight = true;
        }
    	leftPressure = 0;
    }

    /// <summary>
    /// A pressure reading updates turnSpeed only while its direction is active; otherwise the value
    /// is just stored.
    /// </summary>
    public void MoveLeft3d(float pressure, float maxPressure) {
    	leftPressure = pressure;
    	if (moveLeft) {
        	CalculateTurnSpeed(leftPressure, maxPressure);
    	}
    }

    public void MoveRight3d(float pressure, float maxPressure) {
    	rightPressure = pressure;
    	if (moveRight) {
        	CalculateTurnSpeed(rightPressure, maxPressure);
    	}
    }
    /// <summary>
    /// Maps pressure to four turn rates, from startSpeed / 6 up to startSpeed / 3. With maxPressure
    /// 6 and startSpeed 0.5: pressure 0.5 gives 0.083, 1.5 gives 0.1, 3.5 gives 0.125, and 5 or 0
    /// gives 0.167. turnSpeed keeps its last value after release.
    /// </summary>
    private void CalculateTurnSpeed (float pressure, float maxPressure) {
    	if (pressure > 0 && pressure <= maxPressure / 6) {
    		turnSpeed = startSpeed / 6;
    	}
    	else if (pressure > maxPressure / 6 && pressure < maxPressure / 3) {
    		turnSpeed = startSpeed / 5;
    	}
    	else if (pressure > maxPressure / 3 && pressure < maxPressure / 3 * 2) {
    		turnSpeed = startSpeed / 4;
    	}
    	else {
    		turnSpeed = startSpeed / 3;
    	}
    }

    void MoveLeft() {
    	if (Time.timeScale != 0) {
        	wAngleCorrection = 0;
	        sidewayPlayformPosition = sidewayPlatform.localPosition;
	        // Left means positive local x and a higher tilt. At the 0.5 start speed rotateSpeed is
	        // about 0.0167, so a tilt of 0.15 becomes 0.167 and later steps stop at the 0.2 clamp.
	        sidewayPlayformPosition.x += turnSpeed;
	        carRotation.y += rotateSpeed;
	        // Read by the wheel animation until FixedUpdate resets it before the next steering
	        // call.
	        wAngleCorrection = 0.01f;
	        
	        sidewayPlatform.localPosition = sidewayPlayformPosition;
	        carRotation.y = Mathf.Clamp(carRotation.y, -0.2f, 0.2f);
	        transform.localRotation = carRotation;
    	}
    }
    /// <summary>
    /// Mirrors MoveLeft: negative x, lower tilt and a correction of -0.01.
    /// </summary>
    void MoveRight() {
    	if (Time.timeScale != 0) {
        	wAngleCorrection = 0;
	        sidewayPlayformPosition = sidewayPlatform.localPosition;
	        sidewayPlayformPosition.x -= turnSpeed;
	        carRotation.y -= rotateSpeed;
	        wAngleCorrection = -0.01f;

	        sidewayPlatform.localPosition = sidewayPlayformPosition;
	        carRotation.y = Mathf.Clamp(carRotation.y, -0.2f, 0.2f);
	        transform.localRotation = carRotation;
    	}
    }


    Text speedText, leftPressureText, rightPressureText;
	void Update () { 
		if (Time.timeScale != 0) {
			
	    	// Wheel steering animation is skipped while a 360 spin has the wheels locked.
	    	if (!isLockWheels) {
	    		if (!GameManager.instance.IsWallTap()) {
			        WheelAnimationNormal();
				}
				else {
					WheelAnimationWallTap();
					RaycastHit hit;
			        // Starts ahead of the platform along its facing. With a collider length of 5,
			        // the origin is (5 - 1) / 2 = 2 units forward.
			        rayOrigin = sidewayPlatform.position + transform.forward * (carCollider.size.z - 1) / 2;
			        if (Physics.Raycast(rayOrigin, transform.forward, out hit)) {
			            // Only a trigger within 0.27 units stops the car and starts the wall-tap
			            // timer; solid hits and farther triggers are ignored.
			            if (hit.collider.isTrigger && hit.distance <= 0.27f) {
			                isMayMove = false;
			                GameManager.instance.StartWallTapTimer();
			            }
			        }
				}
		    }
	        // Spins each wheel 500 degrees about x per rendered frame, so the visual spin follows
	        // the frame rate, not the car's speed.
	        RotationAxisAnim();

	    	if (speedText != null) {
	        	// Shows speed times 100, rounded: a carSpeed of 1.234 shows SPEED: 123. Text is
	        	// written only when speedText is assigned.
	        	speedText.text = string.Format("SPEED: {0}", Mathf.RoundToInt(carSpeed * 100));
	        }

    	}
    }

    void LateUpdate() {
		if (tougeScene || rallyScene) {
			// In Touge and Rally the camera tracks a third of the car's sideways position. A car
			// at x 6 puts the camera at x 2, keeping its starting height and depth.
			Camera.main.transform.position = new Vector3(sidewayPlatform.position.x / 3, cameraPosition.y, cameraPosition.z);
		}
    }

    private void RotatePropeller () {
        propeller.Rotate(Vector3.up * 500);
    }

    void ActivateExhaustFlames () {
        for (int i = 0; i < exhaustFlameFx.Length; i++) {
            exhaustFlameFx[i].SetActive(true);
        }
    }

    void DeactivateExhaustFlames () {
        for (int i = 0; i < exhaustFlameFx.Length; i++) {
            exhaustFlameFx[i].SetActive(false);
        }
    }

    private void RotationAxisAnim() {
        foreach (var wheel in wheels) {
            wheel.Rotate(Vector3.right * 500);
        }
    }
    
    void ChassisAnimation () {
    	Quaternion chassisRot = chassis.localRotation;
        chassisRot.x = (-carRotation.y + wAngleCorrection / 2 ) * 50 / 180;
        if (acceleration != 0) {
            if (isShifting) {
                chassisRot.z = -0.01f;
            }
            else {
                if (chassisRot.z < 0 && !back) {
                    chassisRot.z += 0.005f;
                }
                else {
                    back = true;
                    if (chassisRot.z > -0.01f) {
                        chassisRot.z -= 0.002f;
                    }
                    else {
                        back = false;
                        isShifting = false;
                    }
                }
            }
        }
        else {
            chassisRot.z = 0f;
        }
        chassis.localRotation = chassisRot;
    }

    void WheelAnimationNormal () {
        if (wheels.Length == 0) {
            return;
        }
        // Builds the front-wheel rotation from the car's world rotation. The x comes from the
        // first wheel so its spin is kept; y is -0.9 times the car's y minus wAngleCorrection,
        // clamped to ±0.11. A car y of 0.1 while steering left gives -0.09 - 0.01 = -0.1.
        fWheelsAngle = transform.rotation;
        fWheelsAngle.x = wheels[0].rotation.x;
        fWheelsAngle.y = fWheelsAngle.y * -0.9f;
        fWheelsAngle.y = fWheelsAngle.y - wAngleCorrection;
        foreach (var wheel in frontWheels) {
            fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -0.11f, 0.11f);
            fWheelsAngle.z = 0f;
            wheel.rotation = fWheelsAngle;
        }
    }

    void WheelAnimationWallTap () {
        if (wheels.Length == 0) {
            return;
        }
        // Same build with a factor of -0.1 and a clamp of ±1, so in the wall-tap stage the wheels
        // barely follow the car's tilt.
        fWheelsAngle = transform.rotation;
        fWheelsAngle.x = wheels[0].rotation.x;
        fWheelsAngle.y = fWheelsAngle.y * -0.1f;
        fWheelsAngle.y = fWheelsAngle.y - wAngleCorrection;
        foreach (var wheel in frontWheels) {
            fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -1f, 1f);
            fWheelsAngle.z = 0f;
            wheel.rotation = fWheelsAngle;
        }
    }

    void OnCollisionEnter(Collision other) {
    	// Unity still sends collision and trigger callbacks to disabled components, so this check
    	// stops a crashed car from reacting further.
    	if (!this.enabled) {
            return;
        }
        if (other.gameObject.CompareTag("Ball")) {
            StartCoroutine(BallTriggered(other));
        }
    }

    void OnTriggerEnter (Collider other) {
        if (!this.enabled) {
            return;
        }
    	// Any tag not listed here, untagged objects included, falls to the default case and
    	// crashes the car.
    	switch (other.tag) {
    		case "Turn360" : {
                isLockWheels = true;
                isMayMove = false;
       		 	StartCoroutine(Turn360());
                // Hiding the trigger makes each spin pickup fire once.
                other.gameObject.SetActive(false);
    		break;
    		}
    		case "Shield" : {
    			shieldEffect.SetActive(true);
    			other.gameObject.SetActive(false);
    			GameManager.instance.SetHasShield(true);
    		break;
    		}
    		case "Hiding" : {
    			other.gameObject.SetActive(false);
    			StartCoroutine(GameManager.instance.HideObstacles());
    		break;
    		}
    		case "Coin" : {
    			other.gameObject.SetActive(false);
    			GameManager.instance.IncreaseCoin();
    		break;
    		}
    		case "Wall Tap" : {
                // The first Wall Tap contact starts the wall stage and drives the car to the wall
                // on its side. Once GameManager reports the stage finished, touching one crashes
                // the car.
                if (!GameManager.instance.IsWallTapFinished()) {
                    GameManager.instance.WallTapStage(true);
                    StartCoroutine(TranslateToWall(leftBorder, rightBorder));
                }
                else {
                    // Disabling comes first so later callbacks return early. Then the crash effect
                    // plays at the car's position, the car is hidden and the speed times 100 is
                    // logged.
                    this.enabled = false;
                    GameManager.instance.CarCrashFx(transform.position);
                    gameObject.SetActive(false);
                    Analytics.CustomEvent("Death speed", new Dictionary<string, object> { { "Speed", carSpeed * 100 } });
                }
    		break;
    		}
    		case "Zombie" :
    		case "Snowman" : {
                GameManager.instance.IncreaseScore();
    			GameManager.instance.IncreaseCollectMultiplier(other.transform.position);
    			other.gameObject.SetActive(false);
    		break;
    		}
    		case "Obstacle" : {

    			if (!GameManager.instance.GetHasShield()) {
    				this.enabled = false;
    				GameManager.instance.CarCrashFx(transform.position);
    				gameObject.SetActive(false);
    				Analytics.CustomEvent("Death speed", new Dictionary<string, object> { { "Speed", carSpeed * 100 } });
    			}
    			else {
    				// The shield absorbs one obstacle: the effect is hidden, the obstacle removed
    				// and the shield flag cleared.
    				shieldEffect.SetActive(false);
    				GameManager.instance.ShieldExplode(other.transform.position);
    				other.gameObject.SetActive(false);
    				GameManager.instance.SetHasShield(false);
    			}
    		break;
    		}
    		default : {
                this.enabled = false;
				GameManager.instance.CarCrashFx(transform.position);
				gameObject.SetActive(false);
				Analytics.CustomEvent("Death speed", new Dictionary<string, object> { { "Speed", carSpeed * 100 } });
    		break;
    		}
    	}
    }

    /// <summary>
    /// Spins the car a full turn about -y over 0.5 s; at 0.25 s it has turned 180°. The last frame
    /// can pass 360°, so the start rotation is restored exactly afterwards. Smokes are toggled at
    /// the start and toggled back at the end.
    /// </summary>
    IEnumerator Turn360() {
        ActivateSmokes();
        var startRot = transform.localRotation;
        float time = 0;
        while (time < 0.5f) {
            time += Time.deltaTime;
            transform.localRotation = startRot * Quaternion.AngleAxis((time / 0.5f) * 360f, new Vector3(0f, -1f, 0f));
            yield return null;
        }
        transform.localRotation = startRot;
        isLockWheels = false;
        isMayMove = true;
        GameManager.instance.IncScoreAnim(GameManager.instance.Turn360Score(), sidewayPlatform.position);
        GameManager.instance.IncreaseQuest(QuestInfo.Type.Turn360);
        ActivateSmokes();
    }

    void ActivateSmokes () {
        for (int i = 0; i < smokes.Length; i++) {
            // Flips each smoke's active state, so two calls cancel out.
            smokes[i].gameObject.SetActive(!smokes[i].gameObject.activeInHierarchy);
        }
    }

    IEnumerator BallTriggered (Collision other) {
        // Sends the ball off at 70 units a second along world -z. The ball needs a Rigidbody and a
        // parent, which is destroyed a second later.
        other.gameObject.GetComponent<Rigidbody>().velocity = -70 * Vector3.forward;
        GameManager.instance.IncScoreAnim(GameManager.instance.BallScore(), sidewayPlatform.position);
        GameManager.instance.IncreaseQuest(QuestInfo.Type.Ball);
        yield return new WaitForSeconds(1f);
        Destroy(other.transform.parent.gameObject);
    }

    public IEnumerator TranslateToWall(float leftBorder, float rightBorder) {
        isMayMove = false;
        // A car at x > 0 heads for leftBorder (11.9), otherwise for rightBorder (-11.25); these
        // parameters hide the fields of the same name.
        if (sidewayPlatform.position.x > 0) {
            float ratio = 0f;
            while (ratio <= 1f) {
                carRotation.y += rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, -0.5f, 0.5f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime;
                // ratio grows by frame time, so the loop lasts about a second. Each frame closes
                // ratio / 4 of the remaining gap, for example a tenth when ratio is 0.4. The
                // camera lerps by the full ratio toward a fixed side view.
                sidewayPlatform.position = Vector3.Lerp(sidewayPlatform.position, new Vector3(leftBorder, sidewayPlatform.position.y, 0f), ratio / 4);
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, new Vector3(7.18f, 11.76f, 8.48f), ratio);
                // Within 0.5 units of the border, the timer start is requested on every remaining
                // frame of the loop. isMayMove stays false after this coroutine ends.
                if (Mathf.Abs(sidewayPlatform.position.x - leftBorder) < 0.5f) {
                    GameManager.instance.StartWallTapTimer();
                }
                yield return null;
            }
        }
        else {
            float ratio = 0f;
            while (ratio <= 1f) {
                carRotation.y -= rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, -0.5f, 0.5f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime;
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, new Vector3(-7.18f, 11.76f, 8.48f), ratio);
                sidewayPlatform.position = Vector3.Lerp(sidewayPlatform.position, new Vector3(rightBorder, sidewayPlatform.position.y, 0f), ratio / 4);
                if (Mathf.Abs(sidewayPlatform.position.x - rightBorder) < 0.5f) {
                    GameManager.instance.StartWallTapTimer();
                }
                yield return null;
            }
        }
    }

    public IEnumerator TranslateFromWall() {
    	isMayMove = false;
        if (sidewayPlatform.position.x > 0) {
            float ratio = 0f;
            float ratioCamera = 0f;
            float ratioCar = 0f;
            // Moves back to x 2.5 at 12 units a second and stops within 0.05 units. The tilt is
            // held between -0.2 and -0.1, angling the car toward the middle.
            while (Vector3.Distance(sidewayPlatform.position, new Vector3(2.5f, sidewayPlatform.position.y, 0f)) > 0.05f) {
                carRotation.y -= rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, -0.2f, -0.1f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime / 4;
                ratioCamera += 1.5f * Time.deltaTime;
                ratioCar = 12f * Time.deltaTime;
                sidewayPlatform.position = Vector3.MoveTowards(sidewayPlatform.position, new Vector3(2.5f, sidewayPlatform.position.y, 0f), ratioCar);
                // ratioCamera keeps growing, so the camera's step toward its starting position
                // gets larger each frame; after one second it is 1.5 units per frame.
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraPosition, ratioCamera);
                yield return null;
            }
            yield return new WaitForSeconds(0.1f);
            // Steering comes back only after a 0.1 s pause once the car is in place.
            isMayMove = true;
        }
        else {
            float ratio = 0f;
            float ratioCamera = 0f;
            float ratioCar = 0f;
            // Mirror case for the right wall: target x -2.5, with the tilt held between 0.1 and
            // 0.2.
            while (Vector3.Distance(sidewayPlatform.position, new Vector3(-2.5f, sidewayPlatform.position.y, 0f)) > 0.05f) {
                carRotation.y += rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, 0.1f, 0.2f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime / 4;
                ratioCamera += 1.5f * Time.deltaTime;
                ratioCar = 12f * Time.deltaTime;
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraPosition, ratioCamera);
                sidewayPlatform.position = Vector3.MoveTowards(sidewayPlatform.position, new Vector3(-2.5f, sidewayPlatform.position.y, 0f), ratioCar);
                yield return null;
            }
            yield return new WaitForSeconds(0.1f);
            isMayMove = true;
        }
    }
}
