/*
 * Runs the garage screen where the player scrolls a horizontal strip of car panels, with two
 * power-up panels (magnet, then shield) as the last two entries. Awake restores the starting panel
 * from PlayerPrefs and enlarges its model. NextCar, PreviousCar and GoToButton change
 * minButtonNum, and SetVehicle swaps which model is enlarged. Update then lerps the strip toward
 * the selected panel. Once it is close, ButtonChecker decides whether to show play, purchase,
 * ad-unlock progress or the owned-power-up icon. StartGame saves the choice, picks a quest and
 * fades into one of the car's levels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public class ScrollRectSelection : MonoBehaviour {
	/// <summary>
	/// First instance created wins; see MakeInstance.
	/// </summary>
	public static ScrollRectSelection instance;
	[SerializeField] GameObject loadingPanel;
	[SerializeField] GameObject errorPanel;
	[SerializeField] Button errorOkButton;
	[SerializeField] Button commonButton, rareButton, epicButton;
	[SerializeField] Text coinText;
	[SerializeField] Button playButton;
	[SerializeField] Image infinityImage;
	[SerializeField] Image magnetImage;
	[SerializeField] Sprite enabledMagnetSprite;
	[SerializeField] Image shieldImage;
	[SerializeField] Sprite enabledShieldSprite;
	[SerializeField] Button purchaseButton;
	[SerializeField] Button adsPurchaseButton;
	[SerializeField] Text adsPurchaseCurrent, adsPurchaseAmount;
	/// <summary>
	/// Per-panel flag telling ButtonChecker whether a locked car offers the watch-ads unlock;
	/// indexed by panel, like adsPurchaseTarget.
	/// </summary>
	[SerializeField] bool[] adsPurchaseCarNumbers;
	/// <summary>
	/// Number of finished rewarded ads needed per panel; compared against the single shared
	/// adsShownCount, not a per-car count.
	/// </summary>
	[SerializeField] int[] adsPurchaseTarget;
	[SerializeField] Text priceText;
	[SerializeField] Localize priceLocalization;
	[SerializeField] Text currencyText;
	[SerializeField] Text currentCarText;
	[SerializeField] Text allCarsCountText;
	[SerializeField] Text carNameText;
	[SerializeField] Localize localizeCarName;
	[SerializeField] Text carGroupText;
	[SerializeField] Localize localizeRarity;
	[SerializeField] RectTransform panel;
	[SerializeField] Image[] carPanels;
	[SerializeField] LevelSettings[] carsSO;
	[SerializeField] RectTransform center;
	[SerializeField] int startButton;
	[SerializeField] float[] distance;
	[SerializeField] float[] distReposition;
	[SerializeField] QuestInfo[] quests;
	int firstQuests;
	bool isDragging = true;
	float lerpSpeed = 6.5f;
	bool targetNearestButton = true;
	/// <summary>
	/// Cumulative rarity boundaries: index below element 0 is common, below element 1 is rare,
	/// anything else epic. With {5, 9}, index 4 is common, 5 is rare and 9 is epic.
	/// </summary>
	[SerializeField] int[] carGroupsCount;
	bool internetConnected = false;
	[SerializeField] AudioClip groupsCarSound, backSound, playSound, purchaseSound;
	[SerializeField] AudioClip nextCarSound;
	[SerializeField] Button leftButton;
	[SerializeField] Button rightButton;
	[SerializeField] Projector[] carProjectors;
	/// <summary>
	/// First child of each car panel, i.e. the model that SetVehicle scales and moves.
	/// </summary>
	Transform[] vehicles;
	int buttonDistance;
	/// <summary>
	/// Index of the currently selected panel; every purchase, price, quest and level lookup uses
	/// it.
	/// </summary>
	int minButtonNum;
	int buttonLength;
	/// <summary>
	/// Index of the model currently in its enlarged pose, so SetVehicle knows which one to shrink
	/// back.
	/// </summary>
	int currentCenterVehicle;
	int qualitySettings;
	int adsShownCount;
	float minDistance;
	AsyncOperation progress;

	void Awake () {
		MakeInstance();
		// Reset in case the previous scene left time paused; the lerp uses Time.deltaTime and the
		// shake delay uses WaitForSeconds, both of which stop at scale 0.
		Time.timeScale = 1;
		#region Check Payment Have Or Not
		if (PlayerPrefs.GetInt("Have Purchase") != 1) {
			AdmobController.instance.DestroyBanner();
			AdmobController.instance.RequestBanner(true);
		}
		#endregion
		#region Advertisement Initialization
		if (!Advertisement.isInitialized) {
			Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
		}
		#endregion

		buttonLength = carPanels.Length;
		// These arrays are rebuilt to match the panel count, so any inspector values for them are
		// replaced here.
		distance = new float[buttonLength];
		distReposition = new float[buttonLength];
		vehicles = new Transform[buttonLength];
		carProjectors = new Projector[buttonLength];
		allCarsCountText.text = carsSO.Length.ToString();

		#region Take Cars Transform
		for (int i = 0; i < vehicles.Length; i++) {
			vehicles[i] = carPanels[i].transform.GetChild(0);
			// May be null for a panel without a projector, which is why every projector access
			// below is null-checked.
			carProjectors[i] = carPanels[i].GetComponentInChildren<Projector>();
		}
		#endregion
		#region Check Temporary Gift
		// A pending gift car overrides the saved car for this visit. The flag is cleared so it
		// applies once, and the gift lasts 6 more races (18 once AllTempCarShown is 1); with
		// RaceCount 10 that stores 16.
		if (PlayerPrefs.GetInt("TemporaryGift") == 1) {
			startButton = PlayerPrefs.GetInt("TempCar");
			PlayerPrefs.SetInt("TemporaryGift", 0);
			if (!PlayerPrefs.HasKey("AllTempCarShown") || PlayerPrefs.GetInt("AllTempCarShown") != 1) {
				PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 6);
			}
			else {
				PlayerPrefs.SetInt("TemporaryGiftRaceCount", PlayerPrefs.GetInt("RaceCount") + 18);
			}
		}
		else {
			startButton = PlayerPrefs.GetInt("Current Car");
		}
		#endregion
		if (PlayerPrefs.HasKey("AdsShownCount")) {
			adsShownCount = PlayerPrefs.GetInt("AdsShownCount");
		}
		else {
			adsShownCount = 0;
		}
		if (PlayerPrefs.HasKey("FirstQuests")) {
			firstQuests = PlayerPrefs.GetInt("FirstQuests");
		}
		else {
			firstQuests = 0;
		}
		// Spacing taken from the first two panels; it needs at least two panels.
		buttonDistance = (int)Mathf.Abs(carPanels[1].GetComponent<RectTransform>().anchoredPosition.x - carPanels[0].GetComponent<RectTransform>().anchoredPosition.x);
		// Shifts the strip left 1100 units per index, so startButton 3 moves it by -3300.
		panel.anchoredPosition = new Vector2(panel.anchoredPosition.x + startButton * -1100, 0);
		minButtonNum = startButton;
		currentCenterVehicle = startButton;
		#region Set Up First Selected Car Transform
		// Only cars get the enlarged pose at startup; the last two indices are power-ups and keep
		// their default pose.
		if (currentCenterVehicle < buttonLength-2) {
			vehicles[currentCenterVehicle].localScale = new Vector3(100, 100, 100);
			vehicles[currentCenterVehicle].localPosition = new Vector3(vehicles[currentCenterVehicle].localPosition.x, -173, vehicles[currentCenterVehicle].localPosition.z);
			if (carProjectors[currentCenterVehicle] != null) {
				// Matches the division by 1.4 in SetVehicle when this car stops being the centre
				// one.
				carProjectors[currentCenterVehicle].orthographicSize *= 1.4f;
			}
		}
		#endregion
		// At this point internetConnected is still false, so any locked item shows the localized
		// buy text until the connection check succeeds.
		ButtonChecker();
		#region Text Adjustment
		if (currentCenterVehicle < buttonLength-2) {//for car showcase
			// Displayed number is 1-based.
			currentCarText.text = (currentCenterVehicle+1).ToString();
			localizeCarName.localizationKey = string.Empty;
			carNameText.text = carsSO[currentCenterVehicle].carName;
			if ((currentCenterVehicle >= 0) && (currentCenterVehicle < carGroupsCount[0])) {
				localizeRarity.localizationKey = "common";
			}
			else if ((currentCenterVehicle >= carGroupsCount[0]) && (currentCenterVehicle < carGroupsCount[1])) {
				localizeRarity.localizationKey = "rare";
			}
			else {
				localizeRarity.localizationKey = "epic";
			}
			localizeRarity.UpdateLocale();
		}
		else {//for powerUps
			currentCarText.gameObject.SetActive(false);
			localizeRarity.localizationKey = "powerUps";
			localizeRarity.UpdateLocale();
		}
		#endregion
		coinText.text = PlayerPrefs.GetInt("Coins").ToString();
		rightButton.onClick.RemoveAllListeners();
		leftButton.onClick.RemoveAllListeners();
		leftButton.onClick.AddListener(() => { PreviousCar(); });
		rightButton.onClick.AddListener(() => { NextCar(); });
		if (PlayerPrefs.GetInt("Has Magnet") == 1) {
			magnetImage.sprite = enabledMagnetSprite;
		}
		if (PlayerPrefs.GetInt("Has Shield") == 1) {
			shieldImage.sprite = enabledShieldSprite;
		}
		// Starts the endless vertical bobbing of the two power-up models.
		StartCoroutine(StartShaking());
	}

	void Start () {
		// Runs after Awake so the first ButtonChecker has already drawn the offline state; a
		// successful check redraws it with store prices.
		StartCoroutine(checkInternetConnection());
	}

	void OnEnable () {
		// Lets the purchase manager refresh the buttons after a purchase; removed again in
		// OnDisable so it stops calling into a disabled screen.
		IAPManager.instance.OnRefreshButton += ButtonChecker;
	}

	void OnDisable () {
		IAPManager.instance.OnRefreshButton -= ButtonChecker;
	}

	void MakeInstance () {
		if (instance == null) {
			instance = this;
		}
	}

	IEnumerator checkInternetConnection () {
		// Any request that completes with an empty error counts as online; every purchase and ad
		// button reads internetConnected at click time.
		WWW www = new WWW("http://google.com");
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			internetConnected = false;
		}
		else {
			internetConnected = true;
			// Redraws so locked items switch from the localized buy text to the store price.
			ButtonChecker();
		}
		www.Dispose();
	}

	IEnumerator StartShaking () {
		float random = Random.Range(1.5f, 2.0f);
		// The magnet and shield models bob between -20 and 20. The second starts 1.5 to 2 seconds
		// later, but both read Time.time, so once running they follow the same curve.
		StartCoroutine(Shaking(vehicles[buttonLength-2], -20, 20));
		yield return new WaitForSeconds(random);
		StartCoroutine(Shaking(vehicles[buttonLength-1], -20, 20));
	}

	IEnumerator Shaking (Transform go, float minPosition, float maxPosition) {
		while (true) {
			// PingPong(50t, 40) climbs 0 to 40 and back over 1.6 seconds, and subtracting 20
			// centres it; at t = 0.5 the offset is 25, so y is 5.
			go.localPosition = new Vector3(go.localPosition.x, minPosition + Mathf.PingPong(50 * Time.time, maxPosition - minPosition), go.localPosition.z);
			yield return null;
		}
	}

	void Update () {
		// The Android back key behaves like the back button.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			BackToMenuButton();
		}
		#region Fadeout
		if (targetNearestButton) {
			minDistance = Mathf.Min(distance);
			for (int i = 0; i < carPanels.Length; i++) {
				if ((minDistance == distance[i]) && (currentCenterVehicle != minButtonNum)) {
				}
			}
		}
		// isDragging false means a snap is pending; the target is the negated local x of the
		// selected panel so that panel lands at the centre.
		if (isDragging == false) {
			LerpToButton(-carPanels[minButtonNum].GetComponent<RectTransform>().localPosition.x);
		}
		#endregion
	}

	void SetVehicle (int index) {
		#region Model Adjustment
		// Shrinks the previous centre model and enlarges the new one. Cars and power-ups use
		// different poses and projector factors (1.4 and 1.1), and each multiply must be undone by
		// the matching divide or projector sizes drift.
		if (index < buttonLength - 2) {
			if (currentCenterVehicle < buttonLength - 2) {
				vehicles[currentCenterVehicle].localPosition = new Vector3(vehicles[currentCenterVehicle].localPosition.x, -184, vehicles[currentCenterVehicle].localPosition.z);
				vehicles[currentCenterVehicle].localScale = new Vector3(70, 70, 70);
				if (carProjectors[currentCenterVehicle] != null) {
					carProjectors[currentCenterVehicle].orthographicSize /= 1.4f;
				}
			}
			else {
				vehicles[currentCenterVehicle].localPosition = new Vector3(0, 0, 0);
				vehicles[currentCenterVehicle].localScale = new Vector3(1, 1, 1);
				if (carProjectors[currentCenterVehicle] != null) {
					carProjectors[currentCenterVehicle].orthographicSize /= 1.1f;
				}
			}
			vehicles[index].localPosition = new Vector3(vehicles[index].localPosition.x, -173, vehicles[index].localPosition.z);
			vehicles[index].localScale = new Vector3(100, 100, 100);
			if (carProjectors[index] != null) {
				carProjectors[index].orthographicSize *= 1.4f;
			}
		}
		else {
			if (currentCenterVehicle < buttonLength - 2) {
				vehicles[currentCenterVehicle].localPosition = new Vector3(vehicles[currentCenterVehicle].localPosition.x, -184, vehicles[currentCenterVehicle].localPosition.z);
				vehicles[currentCenterVehicle].localScale = new Vector3(70, 70, 70);
				if (carProjectors[currentCenterVehicle] != null) {
					carProjectors[currentCenterVehicle].orthographicSize /= 1.4f;
				}
			}
			else {
				vehicles[currentCenterVehicle].localPosition = new Vector3(0, 0, 0);
				vehicles[currentCenterVehicle].localScale = new Vector3(1, 1, 1);
				if (carProjectors[currentCenterVehicle] != null) {
					carProjectors[currentCenterVehicle].orthographicSize /= 1.1f;
				}
			}
			vehicles[index].localPosition = new Vector3(0, 0, -250f);
			vehicles[index].localScale = new Vector3(1.5f, 1.5f, 1.5f);
			if (carProjectors[index] != null) {
				carProjectors[index].orthographicSize *= 1.1f;
			}
		}
		#endregion
		#region Text Adjustment
		if (index < buttonLength - 2) {//for car showcase
			currentCenterVehicle = index;
			currentCarText.gameObject.SetActive(true);
			// Uses minButtonNum, which callers set to index before calling.
			currentCarText.text = (minButtonNum + 1).ToString();
			localizeCarName.localizationKey = string.Empty;
			carNameText.text = carsSO[index].carName;
			if ((index >= 0) && (index < carGroupsCount[0])) {
				localizeRarity.localizationKey = "common";
			}
			else if ((index >= carGroupsCount[0]) && (index < carGroupsCount[1])) {
				localizeRarity.localizationKey = "rare";
			}
			else {
				localizeRarity.localizationKey = "epic";
			}
			localizeRarity.UpdateLocale();
		}
		else {//for powerUps
			currentCenterVehicle = index;
			currentCarText.gameObject.SetActive(false);
			localizeRarity.localizationKey = "powerUps";
			localizeRarity.UpdateLocale();
			// Second-to-last panel is the magnet, last is the shield.
			if (index == buttonLength - 2) {
				localizeCarName.localizationKey = "magnet";
			}
			else {
				localizeCarName.localizationKey = "shield";
			}
			localizeCarName.UpdateLocale();
		}
		#endregion
	}

	void RotateCars () {
		for (int i = 0; i < vehicles.Length; i++) {
			vehicles[i].Rotate(new Vector3(0, 2, 0));
		}
	}

	void LerpToButton (float position) {
		// Moves a fraction of the remaining gap each frame: at 6.5 speed and 0.016 s per frame
		// that is about 10%, so a 1100-unit gap closes about 114 units in the first frame.
		float newX = Mathf.Lerp(panel.anchoredPosition.x, position, Time.deltaTime * lerpSpeed);
		// Snaps the last few units, otherwise the lerp would approach the target forever.
		if (Mathf.Abs(position - newX) < 3) {
			newX = position;
		}
		// Within 50 units ButtonChecker runs every frame. It sets isDragging to true, and the next
		// line overrides that so the lerp continues until the exact snap.
		if (Mathf.Abs(position - newX) < 50) {
			ButtonChecker();
			isDragging = newX == position;//keep lerping until the panel snaps
		}
		Vector2 newPosition = new Vector2(newX, panel.anchoredPosition.y);
		panel.anchoredPosition = newPosition;
	}

	/// <summary>
	/// Hides all action buttons while the strip moves; ButtonChecker shows the right ones again
	/// once the snap is near.
	/// </summary>
	public void StartDrag () {
		lerpSpeed = 5;
		isDragging = true;
		targetNearestButton = true;
		playButton.gameObject.SetActive(false);
		purchaseButton.gameObject.SetActive(false);
		adsPurchaseButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Chooses the action UI for the panel at minButtonNum. An unlocked car shows play; a locked
	/// car shows purchase with a price and, if allowed, ad-unlock progress. The two power-ups show
	/// the infinity icon when owned, otherwise a purchase button. It runs many times per selection,
	/// so it must stay repeatable.
	/// </summary>
	void ButtonChecker () {
		if (minButtonNum < buttonLength-2) {
			if (PlayerPrefs.GetInt("Car Unlock" + carsSO[minButtonNum].carName) == 1) {
				playButton.gameObject.SetActive(true);
				infinityImage.gameObject.SetActive(false);
				purchaseButton.gameObject.SetActive(false);
				adsPurchaseButton.gameObject.SetActive(false);
			}
			else {
				playButton.gameObject.SetActive(false);
				infinityImage.gameObject.SetActive(false);
				purchaseButton.gameObject.SetActive(true);
				// ButtonChecker runs every frame near a snap, so without clearing, listeners would
				// pile up and one click would start several purchases.
				purchaseButton.onClick.RemoveAllListeners();//clear listeners
				purchaseButton.onClick.AddListener(delegate () {
					if (internetConnected) {
						// The closure reads minButtonNum when clicked, so it buys whatever is
						// selected at that moment.
						IAPManager.instance.BuyVehicle(minButtonNum);
					}
					else {
						// Offline: hides the selection UI behind the error panel; its OK handler
						// restores the UI and reruns ButtonChecker, showing the car number only
						// for cars.
						errorPanel.SetActive(true);
						purchaseButton.gameObject.SetActive(false);
						playButton.gameObject.SetActive(false);
						adsPurchaseButton.gameObject.SetActive(false);
						magnetImage.gameObject.SetActive(false);
						shieldImage.gameObject.SetActive(false);
						currentCarText.gameObject.SetActive(false);
						infinityImage.gameObject.SetActive(false);
						commonButton.gameObject.SetActive(false);
						rareButton.gameObject.SetActive(false);
						epicButton.gameObject.SetActive(false);
						errorOkButton.onClick.RemoveAllListeners();
						errorOkButton.onClick.AddListener(delegate () {
							errorPanel.SetActive(false);
							commonButton.gameObject.SetActive(true);
							rareButton.gameObject.SetActive(true);
							epicButton.gameObject.SetActive(true);
							magnetImage.gameObject.SetActive(true);
							shieldImage.gameObject.SetActive(true);
							ButtonChecker();
							if (minButtonNum < buttonLength - 2) {
								currentCarText.gameObject.SetActive(true);
							}
						});
					}
				});
				if (internetConnected) {
					StartCoroutine(GetPrice(minButtonNum));
				}
				else {
					StartCoroutine(PriceLocalization(minButtonNum));
				}
				#region AdsToUnlockVariablesAdjustment
				if (adsPurchaseCarNumbers[minButtonNum]) {
					adsPurchaseButton.gameObject.SetActive(true);
					adsPurchaseCurrent.text = adsShownCount.ToString();
					adsPurchaseAmount.text = adsPurchaseTarget[minButtonNum].ToString();

					// Reaching the ad target unlocks the car on the spot and saves that. With
					// target 5 and 5 ads watched, play replaces purchase.
					if (adsShownCount >= adsPurchaseTarget[minButtonNum]) {
						PlayerPrefs.SetInt("Car Unlock" + carsSO[minButtonNum].carName, 1);
						playButton.gameObject.SetActive(true);
						purchaseButton.gameObject.SetActive(false);
						adsPurchaseButton.gameObject.SetActive(false);
					}
				}
				else {
					adsPurchaseButton.gameObject.SetActive(false);
				}
				#endregion
			}
		}
		else if (minButtonNum == buttonLength - 2) {
			// An owned power-up cannot be played, so only the infinity icon shows, with no play or
			// purchase button.
			if (PlayerPrefs.GetInt("Has Magnet") == 1) {
				magnetImage.sprite = enabledMagnetSprite;
				playButton.gameObject.SetActive(false);
				infinityImage.gameObject.SetActive(true);
				purchaseButton.gameObject.SetActive(false);
				adsPurchaseButton.gameObject.SetActive(false);
			}
			else {
				DefaultPowerUpButtons();
			}
		}
		else {
			if (PlayerPrefs.GetInt("Has Shield") == 1) {
				shieldImage.sprite = enabledShieldSprite;
				playButton.gameObject.SetActive(false);
				infinityImage.gameObject.SetActive(true);
				purchaseButton.gameObject.SetActive(false);
				adsPurchaseButton.gameObject.SetActive(false);
			}
			else {
				DefaultPowerUpButtons();
			}
		}
		// Stops Update's lerp; LerpToButton overrides this while it still needs to move.
		isDragging = true;
	}

	/// <summary>
	/// Purchase state for a power-up that is not yet owned; the purchase manager receives the panel
	/// index just like a car.
	/// </summary>
	void DefaultPowerUpButtons () {
		playButton.gameObject.SetActive(false);
		infinityImage.gameObject.SetActive(true);
		purchaseButton.gameObject.SetActive(true);
		purchaseButton.onClick.RemoveAllListeners();//clear listeners
		purchaseButton.onClick.AddListener(delegate () {
			if (internetConnected) {
				IAPManager.instance.BuyVehicle(minButtonNum);
			}
			else {
				errorPanel.SetActive(true);
				purchaseButton.gameObject.SetActive(false);
				playButton.gameObject.SetActive(false);
				adsPurchaseButton.gameObject.SetActive(false);
				magnetImage.gameObject.SetActive(false);
				shieldImage.gameObject.SetActive(false);
				currentCarText.gameObject.SetActive(false);
				infinityImage.gameObject.SetActive(false);
				commonButton.gameObject.SetActive(false);
				rareButton.gameObject.SetActive(false);
				epicButton.gameObject.SetActive(false);
				errorOkButton.onClick.RemoveAllListeners();
				errorOkButton.onClick.AddListener(delegate () {
					errorPanel.SetActive(false);
					commonButton.gameObject.SetActive(true);
					rareButton.gameObject.SetActive(true);
					epicButton.gameObject.SetActive(true);
					magnetImage.gameObject.SetActive(true);
					shieldImage.gameObject.SetActive(true);
					ButtonChecker();
					if (minButtonNum < buttonLength - 2) {
						currentCarText.gameObject.SetActive(true);
					}
				});
			}
		});
		if (internetConnected) {
			StartCoroutine(GetPrice(minButtonNum));
		}
		else {
			StartCoroutine(PriceLocalization(minButtonNum));
		}
	}

	public void StartGame () {//each car has its level
		// Only players without a purchase get banners; the banner is rebuilt before the scene
		// fade.
		if (PlayerPrefs.GetInt("Have Purchase") != 1) {//For now no permanent banners show up while fading to game scene. So we have to destroy them
			AdmobController.instance.DestroyBanner();
			AdmobController.instance.RequestBanner(false);
		}
		// Disabled so repeated taps cannot start several fades.
		playButton.interactable = false;//used for preventing multiple begin game button presses
		SoundManager.instance.PlayButtonSound(playSound);
		SceneFader.instance.SetUpAnimator(carsSO[minButtonNum].fadePanel);
		SoundManager.instance.StopCarSound();
		SelectQuest(minButtonNum);
		// Saved so the next visit to this screen opens on the same car.
		PlayerPrefs.SetInt("Current Car", minButtonNum);
		int level = 0;
		// Picks a random level when the car has more than one; with a single entry index 0 is used
		// without a random draw.
		if (carsSO[minButtonNum].level.Length != 1) {
			level = Random.Range(0, carsSO[minButtonNum].level.Length);
		}
		SceneFader.instance.FadeIn(carsSO[minButtonNum].level[level].ToString(), 1.0f);
	}

	/// <summary>
	/// A car keeps its assigned quest until its Has Quest flag is cleared; only then is a new one
	/// drawn.
	/// </summary>
	void SelectQuest (int index) {
		if (PlayerPrefs.GetInt("Car" + index + "Has Quest") == 1) {
			PlayerPrefs.SetInt("Current Quest", PlayerPrefs.GetInt("Car" + index + "Set Quest"));
		}
		else {
			RandomizeQuest(index);
		}
	}

	void RandomizeQuest(int carIndex) {
		List<int> questList = new List<int>();
		int questListIndex = 0;
		for (int i = 0; i < quests.Length; i++) {
			// Candidates are quests marked for this car and not yet beaten; the beaten key is
			// built from the quest object's string form.
			if (quests[i].carRefers[carIndex] && (PlayerPrefs.GetInt("Quest Beaten" + quests[i]) != 1)) {
				// Inserting at the running count is the same as appending, so order follows the
				// quests array.
				questList.Insert(questListIndex, i);
				questListIndex++;
			}
		}
		if (questList.Count == 0) {
			// -1 is stored when no quest is left for this car.
			PlayerPrefs.SetInt("Current Quest", -1);
		}
		else {
			int index;
			// The first five quests handed out across all cars are taken in order. firstQuests is
			// a single saved counter: at 2 with four candidates it picks candidate 2 and becomes
			// 3. After that, or when it exceeds the candidate count, the pick is random.
			if (firstQuests < 5 && firstQuests < questList.Count) {
				index = firstQuests;
				firstQuests++;
				PlayerPrefs.SetInt("FirstQuests", firstQuests);
			}
			else {
				index = Random.Range(0, questList.Count);
			}
			PlayerPrefs.SetInt("Current Quest", questList[index]);
			PlayerPrefs.SetInt("Car" + carIndex + "Set Quest", questList[index]);
			// Resets progress for the chosen quest and marks the car as having one, so SelectQuest
			// reuses it next time.
			PlayerPrefs.SetInt("Car" + carIndex + "Quest" + quests[questList[index]] + "Current", 0);
			PlayerPrefs.SetInt("Car" + carIndex + "Has Quest", 1);
		}
	}

	public void EndDrag () {
		// Only re-enables the lerp; minButtonNum is not changed here, so Update moves the strip
		// back to the panel at minButtonNum.
		isDragging = false;
	}

	/// <summary>
	/// Jumps straight to a given panel index. SetVehicle updates the model and text, Update then
	/// lerps there, and ButtonChecker shows the buttons once close.
	/// </summary>
	public void GoToButton (int buttonIndex) {
		SoundManager.instance.PlayButtonSound(groupsCarSound);
		targetNearestButton = false;
		minButtonNum = buttonIndex;
		SetVehicle(minButtonNum);
		isDragging = false;
		playButton.gameObject.SetActive(false);
		purchaseButton.gameObject.SetActive(false);
		adsPurchaseButton.gameObject.SetActive(false);
		infinityImage.gameObject.SetActive(false);
	}

	void NextCar () {
		// Stops at the last panel; PreviousCar stops at 0.
		if (minButtonNum < buttonLength - 1) {
			SoundManager.instance.PlayButtonSound(nextCarSound);
			isDragging = false;
			minButtonNum = minButtonNum + 1;
			// One lerp step is taken at once; Update continues it because isDragging is now false.
			LerpToButton(-carPanels[minButtonNum].GetComponent<RectTransform>().localPosition.x);
			SetVehicle(minButtonNum);
			playButton.gameObject.SetActive(false);
			infinityImage.gameObject.SetActive(false);
			purchaseButton.gameObject.SetActive(false);
			adsPurchaseButton.gameObject.SetActive(false);
			// Hidden until GetPrice or PriceLocalization shows it again for the new panel.
			priceText.enabled = false;
		}
	}

	void PreviousCar () {
		if (minButtonNum > 0) {
			SoundManager.instance.PlayButtonSound(nextCarSound);
			isDragging = false;
			minButtonNum = minButtonNum - 1;
			LerpToButton(-carPanels[minButtonNum].GetComponent<RectTransform>().localPosition.x);
			SetVehicle(minButtonNum);
			playButton.gameObject.SetActive(false);
			infinityImage.gameObject.SetActive(false);
			purchaseButton.gameObject.SetActive(false);
			adsPurchaseButton.gameObject.SetActive(false);
			priceText.enabled = false;
		}
	}

	public void ShowAds () {
		if (internetConnected) {
			ShowOptions options = new ShowOptions();
			options.resultCallback = HandleShowResult;
			// The result arrives in HandleShowResult, which reads minButtonNum then, not at the
			// time of this call.
			Advertisement.Show("rewardedVideo", options);
		}
		else {
			errorPanel.SetActive(true);
			purchaseButton.gameObject.SetActive(false);
			playButton.gameObject.SetActive(false);
			adsPurchaseButton.gameObject.SetActive(false);
			magnetImage.gameObject.SetActive(false);
			shieldImage.gameObject.SetActive(false);
			currentCarText.gameObject.SetActive(false);
			infinityImage.gameObject.SetActive(false);
			commonButton.gameObject.SetActive(false);
			rareButton.gameObject.SetActive(false);
			epicButton.gameObject.SetActive(false);
			errorOkButton.onClick.RemoveAllListeners();
			errorOkButton.onClick.AddListener(delegate () {
				errorPanel.SetActive(false);
				commonButton.gameObject.SetActive(true);
				rareButton.gameObject.SetActive(true);
				epicButton.gameObject.SetActive(true);
				magnetImage.gameObject.SetActive(true);
				shieldImage.gameObject.SetActive(true);
				ButtonChecker();
				if (minButtonNum < buttonLength - 2) {
					currentCarText.gameObject.SetActive(true);
				}
			});
		}
	}

	/// <summary>
	/// Only a finished video counts. It raises the shared ad counter, saves it, and checks the
	/// unlock target of the panel selected at that moment; skipped or failed videos are only
	/// logged.
	/// </summary>
	void HandleShowResult (ShowResult result) {
		if (result == ShowResult.Finished) {
			Debug.Log("Video completed - Offer a reward to the player");
			adsShownCount++;
			PlayerPrefs.SetInt("AdsShownCount", adsShownCount);
			if (adsShownCount >= adsPurchaseTarget[minButtonNum]) {
				PlayerPrefs.SetInt("Car Unlock" + carsSO[minButtonNum].carName, 1);
				playButton.gameObject.SetActive(true);
				purchaseButton.gameObject.SetActive(false);
				adsPurchaseButton.gameObject.SetActive(false);
			}
			else if (adsPurchaseCarNumbers[minButtonNum]) {
				adsPurchaseButton.gameObject.SetActive(true);
				adsPurchaseCurrent.text = adsShownCount.ToString();
				adsPurchaseAmount.text = adsPurchaseTarget[minButtonNum].ToString();
			}
			else {
				adsPurchaseButton.gameObject.SetActive(false);
			}

			#region Unity Analytics
			string eventName = "Shown Ads in Garage";
			Dictionary<string, object> eventValue = new Dictionary<string, object>();
			eventValue.Add("Ads Shown Count", adsShownCount);
			// Reports the running total after each rewarded view.
			Analytics.CustomEvent(eventName, eventValue);
			#endregion
		}
		else if (result == ShowResult.Skipped) {
			Debug.LogWarning("Video was skipped - Do NOT reward the player");
		}
		else if (result == ShowResult.Failed) {
			Debug.LogError("Video failed to show");
		}
	}

	public void BackToMenuButton () {
		#region Reset Banner Ads
		if (PlayerPrefs.GetInt("Have Purchase") != 1) {
			AdmobController.instance.DestroyBanner();
			AdmobController.instance.RequestBanner(false);
		}
		#endregion
		SoundManager.instance.PlayButtonSound(backSound);
		// The car sound is stopped only when SoundManager reports a level sound playing.
		if (SoundManager.instance.IsLevelSound()) {
			SoundManager.instance.StopCarSound();
		}
		AsyncOperation async = SceneManager.LoadSceneAsync(Menus.MainMenu.ToString());
		// Shown while the main menu scene loads in the background.
		loadingPanel.SetActive(true);
	}

	/// <summary>
	/// Empties the price label's localization key and refreshes it, waits one frame, then writes
	/// the store's localized price for the index and shows the label.
	/// </summary>
	IEnumerator GetPrice (int index) {
		priceLocalization.localizationKey = string.Empty;
		priceLocalization.UpdateLocale();
		yield return null;
		priceText.text = IAPManager.instance.GetLocalizedPrice(index);
		priceText.enabled = true;
	}

	/// <summary>
	/// Offline fallback: shows the localized buy label instead of a price.
	/// </summary>
	IEnumerator PriceLocalization (int index) {
		priceText.text = "Buy";
		priceLocalization.localizationKey = "buy";
		priceLocalization.UpdateLocale();
		yield return null;
		priceText.enabled = true;
	}

	/// <summary>
	/// Returns an empty string while offline, otherwise the purchase manager's currency for the
	/// index.
	/// </summary>
	private string GetCurrency (int index) {
		string currency = string.Empty;
		if (internetConnected) {
			currency = IAPManager.instance.GetLocalizedCurrency(index);
		}
		return currency;
	}
}
