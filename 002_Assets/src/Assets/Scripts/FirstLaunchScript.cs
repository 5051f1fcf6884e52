/*
 * Resets saved progress to a first-launch state when SetFirstStart is called. It clears purchase
 * and gift timing keys, and zeroes counters, tutorial flags, coins and power-ups. It also locks
 * every car but the first, zeroes the best score for each Levels name and clears per-car quest
 * progress, then writes everything to disk at once.
 */
using UnityEngine;

public class FirstLaunchScript : MonoBehaviour {
	[SerializeField] int carsLength;
	[SerializeField] QuestInfo[] quests;
	[SerializeField] LevelSettings[] cars;
	public void SetFirstStart () {
		PlayerPrefs.DeleteKey("Have Purchase");
		PlayerPrefs.DeleteKey("LastEnter");
		PlayerPrefs.DeleteKey("First Gift Time");
		PlayerPrefs.SetInt("Gift Count", 0);
		PlayerPrefs.SetInt("Has Magnet", 0);
		PlayerPrefs.SetInt("Has Shield", 0);
		PlayerPrefs.SetInt("AllTempCarShown", 0);
		PlayerPrefs.SetInt("TutorialWallTapCount", 0);
		PlayerPrefs.SetInt("TemporaryGiftRaceCount", 6);
		PlayerPrefs.SetInt("TemporaryGift", 0);
		PlayerPrefs.SetInt("RaceCount", 0);
		PlayerPrefs.SetInt("GameStartedFirstTime", 1);
		PlayerPrefs.SetInt("ShownFirstTutorial", 0);
		PlayerPrefs.SetInt("Shown360Tutorial", 0);
		PlayerPrefs.SetInt("ShownWallTapTutorial", 0);
		PlayerPrefs.SetInt("ShownZombieTutorial", 0);
		PlayerPrefs.SetInt("FirstLaunchCoinReward", 0);
		PlayerPrefs.SetInt("Coins", 0);
		PlayerPrefs.SetInt("AdsShownCount", 0);
		PlayerPrefs.SetInt("Temp Magnet", 0);
		PlayerPrefs.SetInt("Race Count On Start Magnet Reward", 0);
		PlayerPrefs.SetInt("Temp Shield", 0);
		PlayerPrefs.SetInt("Race Count On Start Shield Reward", 0);
		// Starts at 1 so car 0 is skipped and unlocked below; carsLength must not exceed
		// cars.Length.
		for (int i = 1; i < carsLength; i++) {
			PlayerPrefs.SetInt("Car Unlock" + cars[i].carName, 0);
			PlayerPrefs.SetInt("ShownTempCar " + cars[i].carName, 0);
		}
		for (int i = 0; i < System.Enum.GetNames(typeof(Levels)).Length; i++) {
			PlayerPrefs.SetInt("Best Score" + System.Enum.GetNames(typeof(Levels))[i], 0);
		}
		PlayerPrefs.SetInt("Car Unlock" + cars[0].carName, 1);
		PlayerPrefs.SetInt("Current Car", 0);
		PlayerPrefs.SetInt("Rate", 0);
		PlayerPrefs.SetInt("FirstQuests", 0);
		for (int i = 0; i < cars.Length; i++) {
			for (int j = 0; j < quests.Length; j++) {
				PlayerPrefs.SetInt("Car" + i + "Has Quest", 0);
				// quests[j] becomes text through ToString in these keys. The Quest Beaten keys
				// don't depend on i, so they are rewritten once per car.
				PlayerPrefs.SetInt("Quest Beaten" + quests[j], 0);
				PlayerPrefs.SetInt("Car" + i + "Quest" + quests[j] + "Current", 0);
			}
		}
        PlayerPrefs.Save();
	}
}
