/*
 * Holds the Play Games leaderboard and achievement ids used across the game. On click it opens the
 * Play Games achievements screen, and if the player is not signed in it authenticates first and
 * opens the screen from the success event.
 */
using UnityEngine;

public class BralatraShowAwards : MonoBehaviour {
	
	/// <summary>
	/// These ids are passed to PlayGameServices calls elsewhere, for example
	/// AchievementLampsPresented in nGuiGiftAttempt.
	/// </summary>
	public const string GPGS_LeaderboardId = "YOUR_LEADERBOARD_ID";
	
	public const string AchievementTeleportA = "YOUR_ACHIEVEMENT_TELEPORT_A_ID";
	public const string AchievementTeleportB = "YOUR_ACHIEVEMENT_TELEPORT_B_ID";
	public const string AchievementTeleportC = "YOUR_ACHIEVEMENT_TELEPORT_C_ID";
	public const string AchievementTeleportD = "YOUR_ACHIEVEMENT_TELEPORT_D_ID";
	
	public const string AchievementBronzeiLikeToMoveIt = "YOUR_ACHIEVEMENT_BRONZE_MOVE_ID";
	public const string AchievementSilveriLikeToMoveIt = "YOUR_ACHIEVEMENT_SILVER_MOVE_ID";
	public const string AchievementGoldeniLikeToMoveIt = "YOUR_ACHIEVEMENT_GOLDEN_MOVE_ID";
	public const string AchievementPlatinumiLikeToMoveIt = "YOUR_ACHIEVEMENT_PLATINUM_MOVE_ID";
	
	public const string AchievementRiverTownExcellent = "YOUR_ACHIEVEMENT_RIVER_TOWN_ID";
	public const string AchievementToyFactoryExcellent = "YOUR_ACHIEVEMENT_TOY_FACTORY_ID";
	public const string AchievementSportVillageExcellent = "YOUR_ACHIEVEMENT_SPORT_VILLAGE_ID";
	
	public const string AchievementStepOnCat = "YOUR_ACHIEVEMENT_STEP_ON_CAT_ID";
	public const string AchievementInteriorDesigner = "YOUR_ACHIEVEMENT_INTERIOR_DESIGNER_ID";
	public const string AchievementSleepwalkersWakeuped = "YOUR_ACHIEVEMENT_SLEEPWALKERS_ID";
	public const string AchievementBearsCollected = "YOUR_ACHIEVEMENT_BEARS_ID";
	
	public const string AchievementLampsPresented = "YOUR_ACHIEVEMENT_LAMPS_PRESENTED_ID";
	public const string AchievementDonator = "YOUR_ACHIEVEMENT_DONATOR_ID";
	
	private void OnClick() {
		print ("AWARD CLICKED: " + PlayGameServices.isSignedIn());
		// When not signed in, the achievements window opens once from the success callback; OnDisable
		// unsubscribes it so a later sign-in does not open it from a hidden button.
		if (!PlayGameServices.isSignedIn()) {
			// Removing before adding keeps at most one subscription, so several clicks while
			// sign-in is pending still queue a single ShowWindow call.
			GPGManager.authenticationSucceededEvent -= ShowWindow;
			GPGManager.authenticationSucceededEvent += ShowWindow;
			PlayGameServices.authenticate();
		} else {
			// When already signed in, the achievements screen opens at once without an
			// authentication round trip.
			PlayGameServices.showAchievements();
		}
	}
	
	private void OnDisable() {
		GPGManager.authenticationSucceededEvent -= ShowWindow;
	}
	
	/// <summary>
	/// The string from the authentication success event is only logged.
	/// </summary>
	private void ShowWindow(string s) {
		print ("Autentificated " + s);
		GPGManager.authenticationSucceededEvent -= ShowWindow;
		PlayGameServices.showAchievements();
	}
}
