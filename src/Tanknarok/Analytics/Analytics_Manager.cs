/*
 * Sends match results and menu or quick-join outcomes to Unity Analytics as custom events, and
 * passes finished match data to a text-file writer. Start creates one MatchData over the
 * serialized score list, and that object subscribes to level events itself. OnDestroy calls
 * Terminate so those subscriptions are removed. When a match ends, MatchData calls
 * RegisterMatchData and then SaveMatchData with itself.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using System;
using UnityEngine.SceneManagement;
using Tanknarok.Stats;
using Math = System.Math;

namespace Tanknarok.Analytics
{
	public class Analytics_Manager : MonoBehaviour
	{
		[SerializeField]
		private ScoreList scoreList;

		/// <summary>
		/// This field is static and shared by all managers. Each Start overwrites it, and each
		/// OnDestroy terminates whatever instance it holds at that moment.
		/// </summary>
		static private MatchData matchData;

		static public Action<MatchData> OnMatchDataRegistered;

		public void Start()
		{
			matchData = new MatchData(scoreList);
		}

		private void OnDestroy()
		{
			matchData.Terminate();
		}

		static public void RegisterServerShutdownMidGame()
		{
		}

		static public void RegisterMatchData(MatchData matchData)
		{
			// Listeners get the same MatchData object before the analytics event is built from it.
			OnMatchDataRegistered?.Invoke(matchData);
			string eventName = "match_data";
			IDictionary<string, object> eventValues = new Dictionary<string, object>();
			// The duration is rounded to two decimals for the event. For example, 93.4567 seconds
			// is sent as 93.46.
			eventValues.Add("match_duration", Math.Round(matchData.duration, 2));
			eventValues.Add("player_kills", matchData.playerKills);
			eventValues.Add("hazard_kills", matchData.hazardKills);
			eventValues.Add("match_online", matchData.onlineMatch);

			AnalyticsEvent.Custom(eventName, eventValues);
		}
		 
		//Designers
		static public void RegisterIngameMenuChoice(Network_ModeSelection.SelectionMode result, float timeSpent)
		{
			string eventName = "result_ingame_online_menu";
			IDictionary<string, object> eventValues = new Dictionary<string, object>();
			eventValues.Add("result", result);
			// The float is cast to double so that the Math.Round(double, int) overload applies and
			// keeps two decimals.
			eventValues.Add("time_spent", Math.Round((double) timeSpent, 2));

			AnalyticsEvent.Custom(eventName, eventValues);
		}
		
		static public void RegisterFinishQuickJoin(Analytics_States.QuickJoinState selection, float timeSpent)
		{
			string eventName = "result_quick_join";
			IDictionary<string, object> eventValues = new Dictionary<string, object>();
			eventValues.Add("result", selection);
			eventValues.Add("time_spent", Math.Round((double) timeSpent, 2));

			AnalyticsEvent.Custom(eventName, eventValues);
		}

		//Coders
		static public void SaveMatchData(MatchData matchData)
		{
			if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.ANALYTICS))
				Debug.Log("<color=blue>Save match data</color>");
			Analytics_Utils.CreateFileFromMatchData(matchData);
		}
	}
}
