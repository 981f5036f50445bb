/*
 * Ties the static stats and achievement trackers to the lifetime of one Unity component. Start
 * sets up the stats trackers first and then the achievement trackers, handing each the serialized
 * score list, max score, max health or tank list that its Initialize takes. OnDestroy calls
 * Terminate on both groups in the same order.
 */
using UnityEngine;


public class StatsAndAchievementInitializer : MonoBehaviour {

	[SerializeField] private ScoreList scoreList;
	[SerializeField] private IntVariable maxScore;
	[SerializeField] private IntVariable maxHealth;
	[SerializeField] private TankPropertiesList tankList;

	void Start() {
		InitializeStats();
		InitializeAchievements();
	}

	private void InitializeStats() {
		Tanknarok.Stats.Stats_Game.Initialize(scoreList, maxScore);
		Tanknarok.Stats.Stats_InteractableCollider.Initialize();
		Tanknarok.Stats.Stats_Weapon.Initialize();
		Tanknarok.Stats.Network_Stats_Weapon.Initialize();
		Tanknarok.Stats.Stats_Tank.Initialize();
	}

	private void InitializeAchievements() {
		Tanknarok.Achievements.Achievement_Game.Initialize(tankList, maxHealth);
		Tanknarok.Achievements.Achievement_InteractableCollider.Initialize();
		Tanknarok.Achievements.Achievement_Weapon.Initialize(tankList);
		Tanknarok.Achievements.Achievement_Tank.Initialize();
	}

	/// <summary>
	/// Each Terminate here pairs with an Initialize in Start, so destroying this component ends the
	/// trackers it started.
	/// </summary>
	private void OnDestroy() {
		TerminateStats();
		TerminateAchievements();
	}

	private static void TerminateStats() {
		Tanknarok.Stats.Stats_Game.Terminate();
		Tanknarok.Stats.Stats_InteractableCollider.Terminate();
		Tanknarok.Stats.Stats_Weapon.Terminate();
		Tanknarok.Stats.Network_Stats_Weapon.Terminate();
		Tanknarok.Stats.Stats_Tank.Terminate();
	}

	private static void TerminateAchievements() {
		Tanknarok.Achievements.Achievement_Game.Terminate();
		Tanknarok.Achievements.Achievement_InteractableCollider.Terminate();
		Tanknarok.Achievements.Achievement_Weapon.Terminate();
		Tanknarok.Achievements.Achievement_Tank.Terminate();
	}
}
