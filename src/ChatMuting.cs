/*
 * Keeps muted nicknames in a shared StringList asset that is emptied when the component starts.
 * The instance is published through the static script field for checks by player or by nickname.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChatMuting : MonoBehaviour
{
    [SerializeField]
    private TankPropertiesList tankList;

    [SerializeField]
    private StringList mutedPlayers;

    public static ChatMuting script;

    private void Start()
    {
        script = this;
        mutedPlayers.Variable.Clear();
    }

    public bool IsPlayerMuted(Players player)
    {
        // A player is resolved to its tank's nickname, so muting follows the nickname.
        return IsPlayerMuted(tankList.GetTank(player).Nickname);
    }

    public bool IsPlayerMuted(string nickname)
    {
        return mutedPlayers.Variable.Contains(nickname);
    }

    public void MutePlayer(string nickname)
    {
        // The Contains check keeps each nickname in the list at most once.
        if (!mutedPlayers.Variable.Contains(nickname))
        {
            mutedPlayers.Variable.Add(nickname);
        }
    }

    public void UnmutePlayer(string nickname)
    {
        mutedPlayers.Variable.Remove(nickname);
    }

    public void ToggleMute(string nickname, bool value)
    {
        if (value)
        {
            MutePlayer(nickname);
        }
        else
        {
            UnmutePlayer(nickname);
        }
    }
}
