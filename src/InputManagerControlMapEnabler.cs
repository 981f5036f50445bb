/*
 * Switches which Rewired controller map rule set is enabled for every player, with a hold mode for
 * overlays. Entering IN_MENU, TEXT_CHAT or ONLINE_SEARCH applies it and then defers later
 * requests. Each deferred request is stored in nextMapRuleSet, the last one winning, while
 * requests for another overlay are dropped. EndIgnoreState for the current overlay lifts the hold
 * and applies the stored rule set, which defaults to the one active before the overlay. All state
 * is static and shared by every caller.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public class InputManagerControlMapEnabler : MonoBehaviour
{
    public enum RuleSets
    {
        PLAYING,
        LOBBY,
        IN_MENU,
        TEXT_CHAT,
        ID_PUNCHER,
        WAITING_TO_JOIN,
        ONLINE_SEARCH,
    }

    /// <summary>
    /// Each value is the position of the matching rule set in every player's map enabler list.
    /// </summary>
    private static Dictionary<RuleSets, int> ruleSetIndices = new Dictionary<RuleSets, int>()
    {
        { RuleSets.PLAYING , 0},
        { RuleSets.LOBBY , 1},
        { RuleSets.IN_MENU , 2},
        { RuleSets.TEXT_CHAT, 3 },
        { RuleSets.ID_PUNCHER, 4 },
        { RuleSets.WAITING_TO_JOIN, 5 },
        { RuleSets.ONLINE_SEARCH, 6 },
    };

    public static RuleSets currentRuleSet;
    private static RuleSets nextMapRuleSet = RuleSets.PLAYING;
    private static bool enableNewMapsImmediadely = true;

    private static bool ShouldRuleSetIgnoreFutureChanges(RuleSets ruleSet)
    {
        return ruleSet == RuleSets.IN_MENU ||
            ruleSet == RuleSets.TEXT_CHAT ||
            ruleSet == RuleSets.ONLINE_SEARCH;
    }

    /// <summary>
    /// When ignore state is active any controller ruleset gets delayed to be set when ignore state enders.
    /// Example: if in lobby state and chat started. When chat state is ended then new mapset is set.
    /// </summary>
    /// <param name="ruleSet"></param>
    /// <returns>True if ruleset could be set immediately</returns>
    public static bool ChangeControllerMapRuleset(RuleSets ruleSet)
    {
        bool shouldIgnoreMap = ShouldRuleSetIgnoreFutureChanges(ruleSet);
        if (shouldIgnoreMap && !enableNewMapsImmediadely)
        {
            return false;
        }

        if (!enableNewMapsImmediadely)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("<color=green>Set next ruleset: </color>" + ruleSet);

            nextMapRuleSet = ruleSet;
            return false;
        }

        int mapIndex = ruleSetIndices[ruleSet];

        foreach (Player player in ReInput.players.AllPlayers)
        {
            List<ControllerMapEnabler.RuleSet> ruleSets = player.controllers.maps.mapEnabler.ruleSets;
            // Only the rule set at mapIndex ends up enabled; a player with fewer rule sets than
            // that has all of them disabled.
            for (int i = 0; i < ruleSets.Count; i++)
            {
                ruleSets[i].enabled = mapIndex == i;
            }
            player.controllers.maps.mapEnabler.Apply();

            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("SetControllerMap");
        }

        if (shouldIgnoreMap)
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("<color=green>Set next ruleset: </color>" + currentRuleSet);

            enableNewMapsImmediadely = false;
            // currentRuleSet still holds the previous rule set here, because
            // SetNewControllerMapRuleSet updates it only after this returns true, so ending the
            // overlay restores it.
            nextMapRuleSet = currentRuleSet;
        }

        return true;
    }

    public static void EndIgnoreState(RuleSets ruleSet)
    {
        // Ending a state that is not current does nothing, e.g. ending TEXT_CHAT while IN_MENU is
        // current keeps changes on hold.
        if (ruleSet != currentRuleSet)
        {
            return;
        }

        if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("End current state: " + currentRuleSet + ", Next state: " + nextMapRuleSet );

        enableNewMapsImmediadely = true;
        // Example: in LOBBY, chat starts and TEXT_CHAT applies with LOBBY stored as next; a
        // PLAYING request then replaces it; ending TEXT_CHAT applies PLAYING.
        SetNewControllerMapRuleSet(nextMapRuleSet);
    }

    public static void SetNewControllerMapRuleSet(RuleSets ruleSet)
    {
        if (ChangeControllerMapRuleset(ruleSet))
        {
            currentRuleSet = ruleSet;
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("Changed to controller map: " + ruleSet);
        }
        else
        {
            if (TanknarokDebug.IsLogLevelActive(TanknarokDebug.LogCategory.INPUT)) Debug.Log("<color=red>Tried change to controller map: </color>" + ruleSet);
        }
    }

    private void Update()
    {
        if (!Debug_FeatureSelect.FeatureEnabled(Debug_FeatureSelect.Feature.RESET_INPUT_MAP))
        {
            return;
        }
        DebugForceReset();
    }

    private static void DebugForceReset()
    {
        if (Input.GetKeyDown(KeyCode.F8))
        {
            // F8 lifts the hold even in game states other than LOBBY and PLAYING, where no rule
            // set is then applied.
            enableNewMapsImmediadely = true;
            if (GameManager.gameState == GameState.LOBBY)
            {
                SetNewControllerMapRuleSet( RuleSets.LOBBY);
            }
            else if (GameManager.gameState == GameState.PLAYING)
            {
                SetNewControllerMapRuleSet( RuleSets.PLAYING);
            }
        }
    }

    public static bool InMenu => currentRuleSet == RuleSets.IN_MENU;
}
