/*
 * Creates one EmojiPlayer per tank and one RadialMenu per local tank, each keyed by player, and
 * keeps them in step with the TankPropertiesList events. A radial menu selection triggers the
 * emoji on the owner's EmojiPlayer and raises OnEmoSelected. ExternalSelection triggers the emoji
 * without raising that event, for selections that arrive from elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tanknarok.Chat
{
    public class EmoManager : MonoBehaviour
    {
        private Dictionary<Players, RadialMenu> radialMenues = new Dictionary<Players, RadialMenu>();
        private Dictionary<Players, EmojiPlayer> emojiPlayers = new Dictionary<Players, EmojiPlayer>();

        [SerializeField]
        private RadialMenu radialMenuPrefab;

        [SerializeField]
        private EmojiPlayer emojiPlayerPrefab;

        /// <summary>
        /// The same eight-slot array is handed to every emoji player and radial menu, so the
        /// selection indices match across them.
        /// </summary>
        [SerializeField]
        private EmojiSettings[] emojis = new EmojiSettings[8];

        public Action<Players, int> OnEmoSelected;

        [SerializeField]
        private TankPropertiesList tankList;

        void Start()
        {
            tankList.OnLocalTankAdded += OnLocalTankAdded;
            tankList.OnLocalTankRemoved += OnLocalTankRemoved;
            tankList.OnTankAdded += OnTankAdded;
            tankList.OnTankRemoved += OnTankRemoved;
            // Replays the tanks that already exist, since tanks added before these subscriptions
            // would otherwise never get an emoji player or menu.
            foreach (TankPropertiesContent tank in tankList.Variable)
            {
                OnTankAdded(tank);
                if (tankList.LocalPlayers.Contains(tank.Player))
                    OnLocalTankAdded(tank);
            }
        }
        private void OnDestroy()
        {
            tankList.OnLocalTankAdded -= OnLocalTankAdded;
            tankList.OnLocalTankRemoved -= OnLocalTankRemoved;
            tankList.OnTankAdded -= OnTankAdded;
            tankList.OnTankRemoved -= OnTankRemoved;
        }

        private void OnTankAdded(TankPropertiesContent tank)
        {
            EmojiPlayer emo = Instantiate(emojiPlayerPrefab, transform);
            emo.Initialize(emojis,tank);
            // Dictionary.Add throws if the player already has an entry, so an add event must not
            // repeat without a removal in between.
            emojiPlayers.Add(tank.Player, emo);

        }

        private void OnTankRemoved(TankPropertiesContent tank)
        {
            // The indexer throws KeyNotFoundException if this player never had an emoji player
            // created.
            EmojiPlayer emoji = emojiPlayers[tank.Player];
            emojiPlayers.Remove(tank.Player);
            Destroy(emoji.gameObject);

        }

        private void OnLocalTankAdded(TankPropertiesContent tank)
        {
            RadialMenu radMenu = Instantiate(radialMenuPrefab, transform);
            // The handler is attached before Initialize, so a selection raised during setup is not
            // lost.
            radMenu.OnSelectionMade += OnSelectionMade;
            radMenu.Initialize(tank.Player, tank.TankInput.RewiredPlayer, tank.Tank.transform, emojis);
            radialMenues.Add(tank.Player, radMenu);
        }

        private void OnLocalTankRemoved(TankPropertiesContent tank)
        {
            RadialMenu radMenu = radialMenues[tank.Player];
            radMenu.OnSelectionMade -= OnSelectionMade;
            radialMenues.Remove(tank.Player);
            Destroy(radMenu.gameObject);
        }

        private void OnSelectionMade(RadialMenu radialMenu, int index)
        {
            emojiPlayers[radialMenu.GetOwner()].TriggerEmoji(index);
            // Local selections are announced here; ExternalSelection skips this step, so an
            // incoming selection is not raised again.
            OnEmoSelected?.Invoke(radialMenu.GetOwner(), index);
        }

        public void ExternalSelection(Players player, int index)
        {
            emojiPlayers[player].TriggerEmoji(index);
        }
    }
}
