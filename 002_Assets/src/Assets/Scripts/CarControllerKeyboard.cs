/*
 * Moves a keyboard-steered car by pushing the road tagged MainRoad backward each physics step,
 * while the car slides and tilts sideways with the Horizontal axis. FixedUpdate moves the road and
 * the car, and through PlayerMovementKeyboardNormal it raises speed in six gear stages. Update
 * animates the wheels and, in wall-tap mode, raycasts ahead to stop at a wall. LateUpdate makes
 * the camera follow sideways in two scenes. Trigger and collision callbacks dispatch on tag to
 * pickups, crashes and coroutines that clear isMayMove; Turn360 and TranslateFromWall set it back
 * when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CarControllerKeyboard : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Scrolled along its local z in FixedUpdate to show forward motion. Start finds it by the
    /// MainRoad tag and throws if no object carries that tag.
    /// </summary>
    private Transform road;
    private float roadBorder = 7.4f;
    /// <summary>
    /// Wall targets for TranslateToWall: leftBorder is used when the car is at positive world x,
    /// and rightBorder when it is at zero or negative x.
    /// </summary>
    private float leftBorder = 11.9f;
    private float rightBorder = -11.25f;
    private float metersPassed;

    /// <summary>
    /// Start sets this to the car's own transform, so the sideways moves and the rotation writes
    /// act on the same object.
    /// </summary>
    private Transform sidewayPlatform;
    /// <summary>
    /// Scratch copy of the local position, which the movement methods read, edit and write back in
    /// one step.
    /// </summary>
    private Vector3 sidewayPlayformPosition;

    private BoxCollider carCollider;

    [SerializeField] private Transform propeller;
    [SerializeField] private Transform[] frontWheels;
    [SerializeField] private Transform chassis;
    [SerializeField] private Transform[] wheels;
    [SerializeField] private Transform[] smokes;

    /// <summary>
    /// Start overwrites both Inspector values with per-scene defaults.
    /// </summary>
    [SerializeField] private float carSpeed;
    [SerializeField] private float maxSpeed;
    /// <summary>
    /// Derived once in Start from the starting speed and not updated as carSpeed grows. At 0.5,
    /// turnSpeed is about 0.167 per step and rotateSpeed about 0.0167.
    /// </summary>
    private float turnSpeed;
    private float rotateSpeed;
    private float startSpeed;
    private float acceleration;
    /// <summary>
    /// A float, so (6 - gear) / 5 divides without truncation. It runs from 1 to 6.
    /// </summary>
    private float gear;
    /// <summary>
    /// Set on each gear shift and read by ChassisAnimation to dip the chassis.
    /// </summary>
    private bool isShifting;
    private bool back;
    private bool isLockWheels;
    private bool tougeScene;
    private bool rallyScene;
    private bool skyRocksScene;
    /// <summary>
    /// The raw y component of this quaternion is edited directly as the steering value and clamped
    /// to small ranges such as ±0.2. It is not an angle in degrees.
    /// </summary>
    private Quaternion carRotation;
    private Quaternion fWheelsAngle;
    private Quaternion smokeRotation;
    /// <summary>
    /// Set to ±0.01 while a Horizontal key is held and reset each movement step. Added to the wheel
    /// and chassis angles so they lean into the input.
    /// </summary>
    private float wAngleCorrection;

    /// <summary>
    /// Gates steering and acceleration in FixedUpdate. Cleared by Turn360, the wall raycast and
    /// both wall coroutines.
    /// </summary>
    [SerializeField] private bool isMayMove;
    [SerializeField] private Vector3 rayOrigin;
    [SerializeField] private GameObject shieldEffect;
    [SerializeField] private GameObject[] exhaustFlameFx;
    [SerializeField] private AudioClip turboBlow;
    public EngineType engineType;
    private bool isCrash;
    private Text speedText;
    /// <summary>
    /// Camera position captured in Start. LateUpdate keeps its y and z, and TranslateFromWall moves
    /// the camera back to it.
    /// </summary>
    private Vector3 cameraPosition;
    #endregion

    #region Awake, Start, OnEnable, OnDisable
    /// <summary>
    /// Unity calls Awake even when the component starts disabled, so the enabled check skips scene
    /// detection and event subscription for a disabled controller. Each scene flag compares the
    /// active scene name with a Levels enum name.
    /// </summary>
    private void Awake()
    {
        if (enabled)
        {
            tougeScene = SceneManager.GetActiveScene().name == Levels.Touge.ToString() ? true : false;
            rallyScene = SceneManager.GetActiveScene().name == Levels.Rally.ToString() ? true : false;
            skyRocksScene = SceneManager.GetActiveScene().name == Levels.SkyRocks.ToString() ? true : false;

            // These three handlers are added once here rather than in OnEnable. OnDisable removes
            // them together with OnCheckShield.
            GameManager.instance.OnActivateSmokes += ActivateSmokes;
            GameManager.instance.OnActivateExhaust += ActivateExhaustFlames;
            GameManager.instance.OnDeactivateExhaust += DeactivateExhaustFlames;

            SoundManager.instance.SetEngineType(engineType);
        }
        
    }
    private void Start()
    {
        road = GameObject.FindGameObjectWithTag("MainRoad").GetComponent<Transform>();
        carCollider = gameObject.GetComponent<BoxCollider>();
        sidewayPlatform = transform;
        sidewayPlayformPosition = sidewayPlatform.localPosition;
        carRotation = transform.localRotation;
        // Rally gets a faster start and top speed; every other scene uses 0.5 and 1.5.
        if (rallyScene)
        {
            carSpeed = .7f;
            maxSpeed = 2f;
        }
        else
        {
            carSpeed = .5f;
            maxSpeed = 1.5f;
        }
        startSpeed = carSpeed;
        turnSpeed = (carSpeed) / 3;
        rotateSpeed = turnSpeed / 10;
        wAngleCorrection = 0;
        // Per-step speed gain, proportional to the headroom. By default it is (1.5 - 0.5) * 0.001
        // = 0.001; in rally it is (2 - 0.7) * 0.001 = 0.0013.
        acceleration = (maxSpeed - carSpeed) * 0.001f;
        gear = 1;
        isMayMove = true;
        cameraPosition = Camera.main.transform.position;
        isLockWheels = false;
        // Runs after Awake has set the scene flags, because the temporary shield is ignored in
        // rally.
        CheckShield();
        SoundManager.instance.SetAccelerationPitch(maxSpeed, carSpeed, acceleration, 0);
    }
    private void CheckShield()
    {
        // A permanent shield counts in every scene, the temporary one only outside rally. Missing
        // PlayerPrefs keys read as 0, which means no shield.
        if(PlayerPrefs.GetInt("Has Shield") == 1 || (PlayerPrefs.GetInt("Temp Shield") == 1 && !rallyScene))
        {
            shieldEffect.SetActive(true);
            GameManager.instance.SetHasShield(true);
        }
    }
    /// <summary>
    /// Subscribed on every enable, unlike the Awake handlers, so shield re-check requests reach the
    /// car again after it is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        GameManager.instance.OnCheckShield += CheckShield;
    }
    private void OnDisable()
    {
        GameManager.instance.OnActivateSmokes -= ActivateSmokes;
        GameManager.instance.OnActivateExhaust -= ActivateExhaustFlames;
        GameManager.instance.OnDeactivateExhaust -= DeactivateExhaustFlames;
        GameManager.instance.OnCheckShield -= CheckShield;
    }
    #endregion

    #region Update, FixedUpdate LateUpdate
    /// <summary>
    /// Runs at the fixed physics rate, so carSpeed is a distance per physics step, not per second.
    /// </summary>
    private void FixedUpdate()
    {
        if (wheels.Length != 0)
        {
            // Edits the raw quaternion components of each front wheel's world rotation, not Euler
            // angles: y is clamped and z is zeroed before writing back.
            foreach (Transform wheel in frontWheels)
            {
                fWheelsAngle = wheel.rotation;
                fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -50, 50);

                fWheelsAngle.z = 0;
                wheel.rotation = fWheelsAngle;
            }            
        }


        if (GameManager.instance.IsGameStarted())
        {
            // The road moves by carSpeed along its own z each step while the car holds still in z,
            // so speed shows as the world moving past.
            road.Translate(0, 0, carSpeed);
            if (isMayMove)
            {
                // Steering is the same in both modes here. Wall-tap behaviour comes from the
                // raycast in Update and from the wall coroutines.
                if (!GameManager.instance.IsWallTap())
                {
                    // Sideways drift equals carSpeed times the steering component, along the car's
                    // local x. At carSpeed 0.5 and carRotation.y 0.2 it moves 0.1 per step, so the
                    // car keeps sliding while tilted even with no key held.
                    sidewayPlatform.Translate((carSpeed * carRotation.y), 0f, 0f);
                    wAngleCorrection = 0f;
                    PlayerMovementKeyboardNormal();
                }
                else
                {
                    sidewayPlatform.Translate((carSpeed * carRotation.y), 0f, 0f);
                    wAngleCorrection = 0f;
                    PlayerMovementKeyboardNormal();
                }                
            }

            // Distance travelled is read back from the road's world z.
            metersPassed = road.position.z;
        }
        else
        {
            // Before the start the road idles forward at 0.2 per step, except in the two scenes
            // whose camera follows the car.
            if (!tougeScene && !rallyScene)
            {
                road.Translate(0, 0, .2f);
            }
        }

        // Smoke emitters copy the car's rotation with the steering component mirrored, so they
        // trail opposite to the turn.
        for (int i = 0; i < smokes.Length; ++i)
        {
            smokeRotation = carRotation;
            smokeRotation.y = -carRotation.y;
            smokes[i].localRotation = smokeRotation;
        }
        
    }

    /// <summary>
    /// Wall-tap steering: sideways steps are a quarter of turnSpeed. The steering component is
    /// pinned between 0.47 and 0.5 in magnitude, on the sign matching the car's world x, so the car
    /// stays turned toward its wall.
    /// </summary>
    private void PlayerMovementKeyboardWallTap()
    {
        float inputX = Input.GetAxis("Horizontal");
        if(Time.timeScale != 0f)
        {
            wAngleCorrection = 0f;
            sidewayPlayformPosition = sidewayPlatform.localPosition;
            if (inputX < 0)//left
            {
                sidewayPlayformPosition.x += (turnSpeed / 4f);
                carRotation.y += rotateSpeed;
                wAngleCorrection = .01f;
            }
            else if (inputX > 0)//right
            {
                sidewayPlayformPosition.x -= (turnSpeed / 4f);
                carRotation.y -= rotateSpeed;
                wAngleCorrection = -.01f;
            }
            sidewayPlatform.localPosition = sidewayPlayformPosition;
            
            if(sidewayPlatform.position.x < 0f)
            {
                carRotation.y = Mathf.Clamp(carRotation.y, -.5f, -.47f);
            }
            else
            {
                carRotation.y = Mathf.Clamp(carRotation.y, .47f, .5f);
            }
        }        
        // Applied even while paused, unlike the rest of the method.
        transform.localRotation = carRotation;
    }

    /// <summary>
    /// Handles steering and the automatic gearbox. Acceleration runs every step whether or not a
    /// key is held.
    /// </summary>
    private void PlayerMovementKeyboardNormal()
    {
        float inputX = Input.GetAxis("Horizontal");
        if (Time.timeScale != 0f)
        {
            wAngleCorrection = 0f;
            sidewayPlayformPosition = sidewayPlatform.localPosition;
            if (inputX < 0)//left
            {
                // Left input raises local x and the steering component; right input lowers both.
                sidewayPlayformPosition.x += turnSpeed;
                carRotation.y += rotateSpeed;
                wAngleCorrection = .01f;
            }
            else if (inputX > 0)//right
            {
                sidewayPlayformPosition.x -= turnSpeed;
                carRotation.y -= rotateSpeed;
                wAngleCorrection = -.01f;
            }

            sidewayPlatform.localPosition = sidewayPlayformPosition;
            // Limits steering to ±0.2, which caps the sideways drift in FixedUpdate at 0.2 *
            // carSpeed per step.
            carRotation.y = Mathf.Clamp(carRotation.y, -.2f, .2f);
            transform.localRotation = carRotation;

            // Speed climbs until it reaches maxSpeed, possibly overshooting by one step; after
            // that, acceleration is zeroed.
            if (carSpeed < maxSpeed)
            {
                // A shift happens when the remaining gap drops below a shrinking share of the full
                // range: gear g needs gap < range * (6 - g) / 5. With the defaults (range 1.0),
                // gear 1 shifts on the second step, gear 2 above 0.7, gear 3 above 0.9, gear 4
                // above 1.1 and gear 5 above 1.3. At gear 6 the share is zero, so shifting stops.
                if ((maxSpeed - carSpeed) < (maxSpeed - startSpeed) * ((6 - gear) / 5))
                {
                    // The new acceleration averages the old one with 0.001 of the current gap, so
                    // it shrinks as speed nears the top. At gap 0.5 with 0.0008 it becomes (0.0008
                    // + 0.0005) / 2 = 0.00065.
                    acceleration = (acceleration + (maxSpeed - carSpeed) * 0.001f) / 2;
                    isShifting = true;
                    gear++;
                    SoundManager.instance.PlayButtonSound(turboBlow);
                    SoundManager.instance.PlayExhaustSound();
                    // Turning the flames off and on again gives each flame object a fresh
                    // activation for the shift.
                    DeactivateExhaustFlames();
                    ActivateExhaustFlames();
                    SoundManager.instance.SetAccelerationPitch(maxSpeed, startSpeed, acceleration, .01f);
                    if (gear == 6)
                    {
                        SoundManager.instance.AccelerationLoop();
                    }
                }
                carSpeed += acceleration;
            }
            else
            {
                acceleration = 0f;
            }
        }        
    }

    /// <summary>
    /// Per-frame visuals and the wall-tap stop check, all skipped while timeScale is 0.
    /// </summary>
    private void Update()
    {
        if(Time.timeScale != 0f)
        {
            // Wheel steering poses stay frozen during Turn360, which sets isLockWheels.
            if (!isLockWheels)
            {
                if (!GameManager.instance.IsWallTap())
                {
                    WheelAnimationNormal();
                }
                else
                {
                    WheelAnimationWallTap();
                    RaycastHit hit;
                    // The ray starts ahead of the platform along the car's forward, by half of the
                    // collider's unscaled local z size minus one.
                    rayOrigin = sidewayPlatform.position + transform.forward * (carCollider.size.z - 1) / 2;
                    if (Physics.Raycast(rayOrigin, transform.forward, out hit))
                    {
                        // Only trigger colliders within 0.27 stop the car. While the car stays in
                        // range, the timer start can be requested on consecutive frames.
                        if (hit.collider.isTrigger && hit.distance <= 0.27f)
                        {
                            isMayMove = false;
                            GameManager.instance.StartWallTapTimer();
                        }
                    }
                }
            }
            // Wheels spin 500 degrees around x every frame, independent of speed and frame time.
            RotationAxisAnim();

            if (speedText != null)
            {
                // Shows carSpeed scaled by 1000 and rounded, so a speed of 0.5 reads SPEED: 500.
                speedText.text = string.Format("SPEED: {0}", Mathf.RoundToInt(carSpeed * 1000));
            }
        }        
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update, so the camera reads this frame's final car position.
        // It follows x at one third (platform x 6 gives camera x 2) and keeps its start y and z.
        if (tougeScene || rallyScene)
        {
            Camera.main.transform.position = new Vector3(sidewayPlatform.position.x / 3f, cameraPosition.y, cameraPosition.z);
        }        
    }

    /// <summary>
    /// Each call adds 500 degrees around the propeller's local y.
    /// </summary>
    private void RotatePropeller()
    {
        propeller.Rotate(new Vector3(0, 1, 0) * 500);
    }

    private void ActivateExhaustFlames()
    {
        for (int i = 0; i < exhaustFlameFx.Length; ++i)
        {
            exhaustFlameFx[i].SetActive(true);
        }
    }

    private void DeactivateExhaustFlames()
    {
        for (int i = 0; i < exhaustFlameFx.Length; ++i)
        {
            exhaustFlameFx[i].SetActive(false);
        }
    }

    private void RotationAxisAnim()
    {
        foreach (Transform wheel in wheels)
        {
            wheel.Rotate(new Vector3(1, 0, 0) * 500);// Speed of Wheel Rotation
        }
    }

    /// <summary>
    /// Tilts the chassis. Its x follows the mirrored steering plus half the input offset, scaled by
    /// 50 / 180: carRotation.y 0.2 with right input (-0.01) gives (-0.2 - 0.005) * 50 / 180 ≈
    /// -0.057. Its z gives a dip on gear shifts and returns to zero when acceleration is zero.
    /// </summary>
    private void ChassisAnimation()
    {
        Quaternion chassisRotation = chassis.localRotation;

        chassisRotation.x = (-carRotation.y + wAngleCorrection / 2) * 50 / 180;

        if (acceleration != 0)
        {
            // While shifting, z is held at -0.01. Otherwise a negative z rises by 0.005 per call,
            // then the back phase lowers it by 0.002 per call until it reaches -0.01, which clears
            // both back and isShifting.
            if (isShifting)
            {
                chassisRotation.z = -0.01f;
            }
            else if (chassisRotation.z < 0 && !back)
            {
                chassisRotation.z += 0.005f;
            }
            else
            {
                back = true;
                if (chassisRotation.z > -0.01f)
                {
                    chassisRotation.z -= 0.002f;
                }
                else
                {
                    back = false;
                    isShifting = false;
                }
            }
        }
        else
        {
            chassisRotation.z = 0f;
        }
        chassis.localRotation = chassisRotation;
    }

    /// <summary>
    /// Front wheels take the car's world rotation with the steering component mirrored, scaled by
    /// 0.9, offset by the input nudge and clamped to ±0.11. The x component is copied from
    /// wheels[0], whose spin RotationAxisAnim keeps changing.
    /// </summary>
    private void WheelAnimationNormal()
    {
        // Needs at least one entry in wheels, because wheels[0] is read.
        if (wheels.Length == 0) return;
        // rotation by Y axes, change coefficient depending on model geometry
        fWheelsAngle = transform.rotation;
        fWheelsAngle.x = wheels[0].rotation.x;
        fWheelsAngle.y = fWheelsAngle.y * -0.9f;

        //for animation Wheel
        fWheelsAngle.y = fWheelsAngle.y - wAngleCorrection;

        foreach (Transform wheel in frontWheels)
        {
            fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -0.11f, 0.11f);
            fWheelsAngle.z = 0f;
            wheel.rotation = fWheelsAngle;
        }
    }

    /// <summary>
    /// Like the normal version, but the steering is scaled by only -0.1 and clamped to ±1, to fit
    /// the larger ±0.5 steering values used beside the wall.
    /// </summary>
    private void WheelAnimationWallTap()
    {
        if (wheels.Length == 0) return;
        // rotation by Y axes, change coefficient depending on model geometry
        fWheelsAngle = transform.rotation;
        fWheelsAngle.x = wheels[0].rotation.x;
        fWheelsAngle.y = fWheelsAngle.y * -0.1f;

        //for animation Wheel
        fWheelsAngle.y = fWheelsAngle.y - wAngleCorrection;

        foreach (Transform wheel in frontWheels)
        {
            fWheelsAngle.y = Mathf.Clamp(fWheelsAngle.y, -1f, 1f);
            fWheelsAngle.z = 0f;
            wheel.rotation = fWheelsAngle;
        }
    }
    #endregion

    #region OnTrigger and OnCollision
    /// <summary>
    /// Ball hits arrive as physical collisions rather than triggers.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        // Unity still sends collision and trigger messages to a disabled component, so this guard
        // stops a crashed car from reacting further.
        if (!enabled) { return; }

        if (other.gameObject.CompareTag("Ball"))
        {
            StartCoroutine(BallTriggered(other));
        }
    }

    /// <summary>
    /// Dispatches on the other collider's tag. Any tag not listed, including an untagged trigger,
    /// counts as a crash.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!enabled) { return; }
        switch (other.tag)
        {
            // Locks steering and the wheel poses for the spin; Turn360 releases both.
            case "Turn360":
                isLockWheels = true;
                isMayMove = false;
                StartCoroutine(Turn360());
                other.gameObject.SetActive(false);
                break;
            case "Shield":
                other.gameObject.SetActive(false);
                shieldEffect.SetActive(true);
                GameManager.instance.SetHasShield(true);
                break;
            case "Hiding":
                other.gameObject.SetActive(false);
                StartCoroutine(GameManager.instance.HideObstacles());
                break;
            case "Coin":
                other.gameObject.SetActive(false);
                GameManager.instance.IncreaseCoin();
                break;
            // Contact during an unfinished wall-tap stage starts the slide to the wall on the
            // car's side. Once the stage is finished, touching the wall crashes the car.
            case "Wall Tap":
                if (!GameManager.instance.IsWallTapFinished())
                {
                    GameManager.instance.WallTapStage(true);
                    StartCoroutine(TranslateToWall(leftBorder, rightBorder));
                }
                else
                {
                    // Disabling the component first makes any further callbacks in the same step
                    // return early, before the object is deactivated.
                    enabled = false;
                    GameManager.instance.CarCrashFx(transform.position);
                    gameObject.SetActive(false);
                }
                break;

            case "Zombie":
            case "Snowman":
                GameManager.instance.IncreaseScore();
                GameManager.instance.IncreaseCollectMultiplier(other.transform.position);
                other.gameObject.SetActive(false);
                break;

            // A shield absorbs one obstacle and is then used up.
            case "Obstacle":
                if (!GameManager.instance.GetHasShield())
                {
                    enabled = false;
                    GameManager.instance.CarCrashFx(transform.position);
                    gameObject.SetActive(false);
                }
                else
                {
                    shieldEffect.SetActive(false);
                    GameManager.instance.ShieldExplode(other.transform.position);
                    other.gameObject.SetActive(false);
                    GameManager.instance.SetHasShield(false);
                }
                break;

            default:
                enabled = false;
                GameManager.instance.CarCrashFx(transform.position);
                gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Spins the car a full turn about -y in half a second, then restores the exact starting
    /// rotation, discarding any overshoot from the last frame. ActivateSmokes toggles, so the first
    /// call shows the smoke and the last one hides it.
    /// </summary>
    IEnumerator Turn360()
    {
        ActivateSmokes();

        Quaternion startRot = transform.localRotation;
        float time = 0;
        while (time < .5f)
        {
            time += Time.deltaTime;
            transform.localRotation = (startRot * Quaternion.AngleAxis((time / .5f) * 360f, new Vector3(0, -1, 0)));
            yield return null;
        }
        transform.localRotation = startRot;
        isLockWheels = false;
        isMayMove = true;
        GameManager.instance.IncScoreAnim(GameManager.instance.Turn360Score(), sidewayPlatform.position);
        GameManager.instance.IncreaseQuest(QuestInfo.Type.Turn360);
        ActivateSmokes();
    }

    /// <summary>
    /// Flips each smoke object's active state. The GameManager event uses the same toggle, so calls
    /// must come in pairs to return the smoke to hidden.
    /// </summary>
    private void ActivateSmokes()
    {
        for (int i = 0; i < smokes.Length; ++i)
        {
            smokes[i].gameObject.SetActive(!smokes[i].gameObject.activeInHierarchy);
        }
    }

    /// <summary>
    /// Sends the ball along world -z at 70 units per second, then awards score and quest progress.
    /// After one second it destroys the ball's parent object, so the ball needs a Rigidbody and a
    /// parent. The coroutine stops if the car is deactivated first.
    /// </summary>
    private IEnumerator BallTriggered(Collision other)
    {
        other.gameObject.GetComponent<Rigidbody>().velocity = -70 * Vector3.forward;
        GameManager.instance.IncScoreAnim(GameManager.instance.BallScore(), sidewayPlatform.position);
        GameManager.instance.IncreaseQuest(QuestInfo.Type.Ball);

        yield return new WaitForSeconds(1f);
        Destroy(other.transform.parent.gameObject);
    }

    /// <summary>
    /// Slides the car to the wall on its own side over about one second of frames, turning it
    /// toward the wall and moving the camera to a side view. It leaves isMayMove false, and its
    /// parameters shadow the fields of the same name.
    /// </summary>
    public IEnumerator TranslateToWall(float leftBorder, float rightBorder)
    {
        isMayMove = false;
        if (sidewayPlatform.position.x > 0)
        {
            float ratio = 0;
            while (ratio <= 1)
            {
                carRotation.y += rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, -.5f, .5f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime;
                // Each frame covers ratio / 4 of the remaining gap, so with ratio near 0.5 the car
                // moves 12.5% of the way. World z is forced to 0, and the car need not reach the
                // border exactly when the loop ends.
                sidewayPlatform.position = Vector3.Lerp(sidewayPlatform.position, new Vector3(leftBorder, sidewayPlatform.position.y, 0), ratio / 4);
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, new Vector3(7.18f, 11.76f, 8.48f), ratio);

                // Once the car is within 0.5 of the border, the wall-tap timer is requested,
                // possibly on several frames.
                if (Mathf.Abs(sidewayPlatform.position.x - leftBorder) < .5f)
                {
                    GameManager.instance.StartWallTapTimer();
                }
                yield return null;
            }
        }
        else
        {
            float ratio = 0;
            while (ratio <= 1)
            {
                carRotation.y -= rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, -.5f, .5f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime;
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, new Vector3(-7.18f, 11.76f, 8.48f), ratio);
                sidewayPlatform.position = Vector3.Lerp(sidewayPlatform.position, new Vector3(rightBorder, sidewayPlatform.position.y, 0), ratio / 4);
                if (Mathf.Abs(sidewayPlatform.position.x - rightBorder) < .5f)
                {
                    GameManager.instance.StartWallTapTimer();
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns the car from the wall to x = ±2.5 on its current side at 12 units per second.
    /// Meanwhile the camera moves toward its start position with a step that grows by 1.5 *
    /// deltaTime each frame. Steering is re-enabled after the car arrives within 0.05 and a 0.3
    /// second pause.
    /// </summary>
    public IEnumerator TranslateFromWall()
    {
        isMayMove = false;
        if(sidewayPlatform.position.x > 0)
        {
            float ratio = 0f;
            float ratioCamera = 0f;
            float ratioCar = 0f;
            while(Vector3.Distance(sidewayPlatform.position, new Vector3(2.5f, sidewayPlatform.position.y, 0)) > .05f)
            {
                carRotation.y -= rotateSpeed;
                // Steering is held between -0.2 and -0.1 here, and between 0.1 and 0.2 on the
                // other side, opposite in sign to the ±0.5 pose used beside the wall.
                carRotation.y = Mathf.Clamp(carRotation.y, -0.2f, -0.1f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime / 4f;
                ratioCamera += 1.5f * Time.deltaTime;
                ratioCar = 12f * Time.deltaTime;
                sidewayPlatform.position = Vector3.MoveTowards(sidewayPlatform.position, new Vector3(2.5f, sidewayPlatform.position.y, 0), ratioCar);
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraPosition, ratioCamera);
                yield return null;
            }
            yield return new WaitForSeconds(.3f);
            isMayMove = true;
        }
        else
        {
            float ratio = 0f;
            float ratioCamera = 0f;
            float ratioCar = 0f;
            while (Vector3.Distance(sidewayPlatform.position, new Vector3(-2.5f, sidewayPlatform.position.y, 0)) > 0.05f)
            {                
                carRotation.y += rotateSpeed;
                carRotation.y = Mathf.Clamp(carRotation.y, 0.1f, 0.2f);
                transform.localRotation = carRotation;
                ratio += Time.deltaTime / 4f;
                ratioCamera += 1.5f * Time.deltaTime;
                ratioCar = 12f * Time.deltaTime;
                Camera.main.transform.position = Vector3.MoveTowards(Camera.main.transform.position, cameraPosition, ratioCamera);
                sidewayPlatform.position = Vector3.MoveTowards(sidewayPlatform.position, new Vector3(-2.5f, sidewayPlatform.position.y, 0), ratioCar);
                
                yield return null;
            }
            yield return new WaitForSeconds(.3f);
            isMayMove = true;
        }
        
    }
    #endregion
}
