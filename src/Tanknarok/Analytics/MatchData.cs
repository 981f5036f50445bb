using System.Collections.Generic;
using System.Linq;

namespace Tanknarok.Analytics
{
	/// <summary>
	/// Information that has been collected over all rounds played in a match
	/// </summary>
	public class MatchData
	{
		/// <summary>
		/// The total duration of the sum of all rounds
		/// </summary>
		public float duration = 0f;

		/// <summary>
		/// The total amount of rounds
		/// </summary>
		public int roundsPlayed => matchRoundData.Count;

		/// <summary>
		/// The total amount of player kills of the sum of all rounds
		/// </summary>
		public int playerKills = 0;

		/// <summary>
		/// The total amount of hazard kills of the sum of all rounds
		/// </summary>
		public int hazardKills = 0;

		/// <summary>
		/// Dictionary with weapon id as key, number of kills as value of the sum of all rounds
		/// </summary>
		public Dictionary<int, int> killsByWeapon = new Dictionary<int, int>();
		
		/// <summary>
		/// A collection of match data for ruond played
		/// </summary>
		private List<RoundData> matchRoundData = new List<RoundData>();

		/// <summary>
		/// True if the match was online
		/// </summary>
		public bool onlineMatch = false;

		private RoundData currentRound;
		
		/// <summary>
		/// The winner of the whole match
		/// </summary>
		public Players winner;

		private ScoreList scoreList;

		public MatchData(ScoreList scoreList)
		{
			this.scoreList = scoreList;
			// Subscribes to static level events. Terminate must be called or this instance stays
			// referenced and keeps counting.
			LevelManager.OnRoundOver += OnRoundOver;
			LevelManager.OnMatchOver += OnMatchOver;
			LevelManager.OnMatchStarted += OnMatchStarted;

			currentRound = new RoundData();
		}

		public void Terminate()
		{
			LevelManager.OnRoundOver -= OnRoundOver;
			LevelManager.OnMatchOver -= OnMatchOver;
			LevelManager.OnMatchStarted -= OnMatchStarted;
			
			currentRound.Terminate();
		}

		private void OnRoundOver()
		{
			HandleRoundOver();
		}

		private void OnMatchStarted()
		{
			ClearMatchData();
			currentRound.ClearRoundData();
			// Online is decided at match start from the Bolt mode in effect then.
			onlineMatch = !BoltNetwork.IsSinglePlayer;
		}

		private void ClearMatchData()
		{
			duration = 0f;
			playerKills = 0;
			hazardKills = 0;
			killsByWeapon.Clear();
			matchRoundData.Clear();
		}

		private void OnMatchOver()
		{
			// The final round is recorded through the same path as a normal round before the
			// totals are reported.
			OnRoundOver(); //The round is over in the match as well
			FindWinner();
			Analytics_Manager.RegisterMatchData(this);
			Analytics_Manager.SaveMatchData(this);
		}

		private void FindWinner()
		{
			// Starting at 0 means that if all scores are 0, winner keeps its previous value. On a
			// tie, the lowest index wins.
			int score = 0;
			for(int i = 0; i < scoreList.Variable.Count; i++)
			{
				if(scoreList.Variable[i] > score)
				{
					score = scoreList.Variable[i];
					winner = (Players) i;
				}
			}
		}

		public void HandleRoundOver()
		{
			currentRound.levelName = LevelManager.GetNameOfPreviousLevel();
			currentRound.numberOfPlayers = TankPropertiesList.Count;
			currentRound.SetWinner(scoreList);
			// The scores are copied into an array so later score changes do not alter stored
			// rounds.
			currentRound.score = scoreList.Variable.ToArray();
			CollectStats(currentRound);
			// A copy is stored because currentRound is reused and cleared right after.
			matchRoundData.Add(new RoundData(currentRound));
			currentRound.ClearRoundData();
			// The next round's winner is whoever scores past these scores.
			currentRound.score = scoreList.Variable.ToArray();
		}

		/// <summary>
		/// Adds stats gathered in a round to the total
		/// </summary>
		/// <param name="roundData"></param>
		void CollectStats(RoundData roundData)
		{
			// Match duration is the sum of the round durations, so time between rounds is not
			// counted.
			duration += roundData.GetRoundDuration();
			playerKills += roundData.playerKills;
			hazardKills += roundData.hazardKills;

			foreach(int weaponId in roundData.killsByWeapon.Keys)
			{
				if(killsByWeapon.ContainsKey(weaponId))
				{
					killsByWeapon[weaponId] += roundData.killsByWeapon[weaponId];
				}
				else
				{
					killsByWeapon.Add(weaponId, roundData.killsByWeapon[weaponId]);
				}
			}
		}

		/// <summary>
		/// Returns all stored round data
		/// </summary>
		/// <returns></returns>
		public List<RoundData> GetAllRoundData()
		{
			return matchRoundData;
		}
	}
}
