/*
 * Three projectile-damage authority modes: shooter-favoured, server-authoritative and
 * client-authoritative.
 */
using UnityEngine;

public enum NetworkProjectileDamage {

    FAVOUR_THE_SHOOTER,
    SERVER_AUTHORATIVE,
    CLIENT_AUTHORATIVE
}
