/*
 * Central lookup of layer indices and tag strings. Initialize must run before the layer fields are
 * read, because they stay 0 until then; LayerMask.NameToLayer returns -1 for a name not defined in
 * the project. Initialize also fills the tag-to-player map from the Players enum names. It can run
 * only once, because Dictionary.Add throws on a repeated key.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TagsAndLayersUtil
{
    #region Layers
    public static int playerLayer;

    public static int projectileLayer;

    public static int areaOfEffectLayer;

    public static int actorLayer;

    public static int blockerLayer;

    public static int groundLayer;

    public static int interactableColliderLayer;

    public static int hazardLayer;

    public static int invisibleForCameraLayer;

    public static int mouseCollisionLayer;    
 

    public static void Initialize()
    {
        playerLayer = LayerMask.NameToLayer("Player");

        actorLayer = LayerMask.NameToLayer("Actor");

        projectileLayer = LayerMask.NameToLayer("Projectile");

        areaOfEffectLayer = LayerMask.NameToLayer("AreaOfEffect");

        blockerLayer = LayerMask.NameToLayer("Blocker");

        groundLayer = LayerMask.NameToLayer("Ground");

        interactableColliderLayer = LayerMask.NameToLayer("InteractableCollider");

        hazardLayer = LayerMask.NameToLayer("HazardLayer");

        invisibleForCameraLayer = LayerMask.NameToLayer("InvisibleForCamera");

        mouseCollisionLayer = LayerMask.NameToLayer("MouseRayCollider");

        foreach (Players player in System.Enum.GetValues(typeof(Players)))
        {
            // Keys are the enum member names as ToString returns them, so a lookup matches only
            // that exact, case-sensitive text.
            playerTags.Add(player.ToString(), player);
        }
    }
    #endregion Layers

    #region Tags
    #region ExtraTags
    public static string controlled = "Controlled";

    public static string piercing = "Piercing";

    public static string car = "Car";

    public static string train = "Train";
    #endregion ExtraTags
    #region Players
    public static string player1 = "PLAYER1";

    public static string player2 = "PLAYER2";

    public static string player3 = "PLAYER3";

    public static string player4 = "PLAYER4";

    /// <summary>
    /// Unknown tags, including non-player tags, return Players.NONE instead of throwing.
    /// </summary>
    public static Players PlayerTagToEnum(string tag)
    {
        Players resultTag;
        if (playerTags.TryGetValue(tag, out resultTag)) return resultTag;
        else return Players.NONE;
    }

    private static Dictionary<string, Players> playerTags = new Dictionary<string, Players>();

    #endregion Players
    #endregion Tags
}
