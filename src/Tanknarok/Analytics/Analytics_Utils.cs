/*
 * Writes a finished match as a readable text report in the persistent data folder.
 * CreateFileFromMatchData puts the match totals first, then one block per round. The helpers
 * format durations to two decimals, join scores with ' | ' and list kills per weapon. A counter
 * kept in PlayerPrefs numbers the files so each save gets a new name, and an IOException during
 * writing is caught rather than thrown.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tanknarok.Stats;
using Math = System.Math;

namespace Tanknarok.Analytics
{
	public class Analytics_Utils
	{
		private static uint currentMatchDataIncrement = 0;

		static string fileName = "TANKNAROK_MatchData_";
		static string fileNameSuffix = ".txt";

		static string currentMatchDataIncrementKey = "currentMatchDataIncrement";
		static string content;

		/// <summary>
		/// Creates a text file with all match data saved
		/// </summary>
		static public void CreateFileFromMatchData(MatchData matchData)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(MatchDataToString(matchData));
			stringBuilder.Append(RoundDataToString(matchData.GetAllRoundData()));

			// The file index persists across sessions. With no key stored yet, the first report is
			// TANKNAROK_MatchData_0.txt and the stored value becomes 1.
			int incrementVal = 0;
			if(PlayerPrefs.HasKey(currentMatchDataIncrementKey))
			{
				incrementVal = PlayerPrefs.GetInt(currentMatchDataIncrementKey);
			}
			WriteToFile(fileName + incrementVal + fileNameSuffix, stringBuilder);
			// The counter advances after the write attempt whether or not the write succeeded,
			// because WriteToFile catches IOException.
			incrementVal++;
			PlayerPrefs.SetInt(currentMatchDataIncrementKey, incrementVal);
		}

		static StringBuilder MatchDataToString(MatchData matchData)
		{
			StringBuilder content = new StringBuilder();
			content.Append("TOTAL MATCH STATS:\n");
			content.AppendFormat("Online match: {0}\n", matchData.onlineMatch);
			content.AppendFormat("Match duration: {0} sec\n", Math.Round(matchData.duration, 2));
			content.AppendFormat("Rounds played: {0}\n", matchData.roundsPlayed);
			content.AppendFormat("Player kills: {0} \n", matchData.playerKills);
			content.AppendFormat("Hazard kills: {0} \n", matchData.hazardKills);
			content.AppendFormat("Kills by weapons: \n {0} \n\n",
				GenerateContentFromDict(matchData.killsByWeapon));
			return content;
		}

		static StringBuilder RoundDataToString(List<RoundData> roundDataList)
		{
			StringBuilder contentString = new StringBuilder();
			contentString.Append("ROUND STATS: \n");

			// Rounds are numbered from 1 in the order they were added to the list.
			int count = 1;
			foreach(RoundData roundData in roundDataList)
			{
				contentString.Append("-----------------------------------------------\n");
				contentString.AppendFormat("Round {0} - {1}\n", count, roundData.levelName);
				contentString.AppendFormat("Round duration: {0} sec\n", Math.Round(roundData.duration, 2));
				contentString.AppendFormat("Number of players: {0} \n", roundData.numberOfPlayers);
				contentString.AppendFormat("Player kills: {0}\n", roundData.playerKills);
				contentString.AppendFormat("Hazard kills: {0} \n", roundData.hazardKills);
				// Scores are the snapshot taken when the round ended, so they are cumulative match
				// scores at that point.
				contentString.AppendFormat("Score: {0} \n", GenerateContentFromScoreList(roundData.score));
				
				contentString.AppendFormat("Kills by weapon: \n {0} \n",
					GenerateContentFromDict(roundData.killsByWeapon));
				count++;
			}
			contentString.Append("-----------------------------------------------\n");

			return contentString;
		}

		/// <summary>
		/// Joins the scores with ' | ' and adds no trailing separator. For example, {3, 1, 0} gives
		/// '3 | 1 | 0', and an empty array gives empty text.
		/// </summary>
		static StringBuilder GenerateContentFromScoreList(int[] scores)
		{
			StringBuilder content = new StringBuilder();
			for(int i = 0; i < scores.Length; i++)
			{
				content.Append(scores[i]);
				if(i != scores.Length - 1)
				{
					content.Append(" | ");
				}
			}

			return content;
		}

		/// <summary>
		/// Produces one tab-indented line per weapon id, in dictionary enumeration order. For
		/// example, {2: 5} gives a line saying 5 kills with the weapon named by id 2. An empty
		/// dictionary gives an empty string.
		/// </summary>
		static string GenerateContentFromDict(Dictionary<int, int> killsByWeapon)
		{
			string content = "";
			foreach(int i in killsByWeapon.Keys)
			{
				content += "\t" + killsByWeapon[i] + " kills with weapon " + Stats_Weapon.GetWeaponName(i) +
				           " (id " + i + ")\n";
			}

			return content;
		}

		static void WriteToFile(string fileName, StringBuilder content)
		{
			try
			{
				// FileMode.Create replaces any existing file with that name. The using block
				// flushes and closes the writer, and the stream with it.
				using(StreamWriter w = new StreamWriter(new FileStream(GetFilePath(fileName), FileMode.Create)))
				{
					w.Write(content);
				}
			}
			catch(IOException)
			{
				// Only IOException is caught here. The error is logged only when the file
				// read/write log category is active.
				if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.FILE_READ_WRITE))
					Debug.LogError("IOException while trying to write Match Data");
			}
		}

		static string GetFilePath(string fileName)
		{
			string path = Application.persistentDataPath + "/" + fileName;
			if(TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.FILE_READ_WRITE))
				Debug.Log("<color=blue>DataPath: " + path + "</color>");
			return path;
		}
	}
}
