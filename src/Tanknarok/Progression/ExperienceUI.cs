/*
 * Shows a finished match's XP breakdown in a text field three seconds after the manager reports
 * it. It subscribes to the ExperienceManager set in the inspector and lists each source and the
 * total with rich-text colour tags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Tanknarok.Progression
{

    public class ExperienceUI : MonoBehaviour
    {
        [SerializeField] ExperienceManager experienceManager;

        [SerializeField] TMP_Text experienceText;

        private void Start()
        {
            experienceManager.OnExperienceGathered += OnExperienceGathered;
        }

        private void OnDestroy()
        {
            experienceManager.OnExperienceGathered -= OnExperienceGathered;
        }

        void OnExperienceGathered(ExperienceData experienceData)
        {
            // Starts one coroutine per report; if two reports arrive within three seconds, both
            // print and the later one leaves its text shown.
            StartCoroutine(PrintExperience(experienceData));
        }
        System.Collections.IEnumerator PrintExperience(ExperienceData experienceData)
        {
            yield return new WaitForSeconds(3);

            string text = "Time played: <color=yellow>+ " + experienceData.time + "XP</color>" + "\n";
            text += "Match finished: <color=yellow>+ " + experienceData.matchFinished + "XP</color>" + "\n";
            text += "Match won: <color=yellow>+ " + experienceData.matchWon + "XP</color>" + "\n";
            text += "Rounds won: <color=yellow>+ " + experienceData.roundsWon + "XP</color>" + "\n";
            text += "First win of the day: <color=yellow>+ " + experienceData.firstWinOfTheDay + "XP</color>" + "\n";
            text += "First match of the day: <color=yellow>+ " + experienceData.firstMatchOfTheDay + "XP</color>" + "\n";
            text += "Kills: <color=yellow>+ " + experienceData.kill + "XP</color>"+ "\n";
            // The total comes from GetTotal, so it matches the sum of the lines above.
            text += "Total: <color=yellow>+ " + experienceData.GetTotal() + "XP</color>";

            experienceText.SetText(text);
        }
    }
}
