/*
 * Shows one join indicator per player slot, swapping each child Image between a join-in and a
 * joined sprite as tanks enter or leave the shared tank list. OnEnable subscribes to the list's
 * events, rebuilds the indicators from the children and sets all four slots from the list's
 * current contents; OnDisable unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllPlayerJoinUI : MonoBehaviour
{
    [SerializeField] private TankPropertiesList tanks;
    [SerializeField] private Sprite joinInImage;
    [SerializeField] private Sprite joinedImage;
    private List<Image> playerIndicators = new List<Image>();

    private void OnEnable()
    {
        tanks.OnTankAdded += PlayerJoined;
        tanks.OnTankRemoved += PlayerLeft;
        

        playerIndicators.Clear();

        // Indicators are indexed by child order and the player number is the index, so the first
        // four children must carry Image components in player order.
        foreach (Transform child in transform)
        {
            playerIndicators.Add(child.GetComponent<Image>());
        }


        for (int i = 0; i < 4; i++)
        {
            if (tanks.GetTank((Players)i) == null)
            {
                ChangeIndicatorImage(i, joinInImage);
            }
            else
            {
                ChangeIndicatorImage(i, joinedImage);
            }
        }
    }
    private void OnDisable()
    {
        tanks.OnTankAdded -= PlayerJoined;
        tanks.OnTankRemoved -= PlayerLeft;
    }

    private void PlayerJoined(TankPropertiesContent tank)
    {
        int player = (int)tank.Player;
        ChangeIndicatorImage(player, joinedImage);
    }
    private void PlayerLeft(TankPropertiesContent tank)
    {
        int player = (int)tank.Player;
        ChangeIndicatorImage(player, joinInImage);
    }
    private void ChangeIndicatorImage(int index, Sprite sprite)
    {
        playerIndicators[index].sprite = sprite;
    }
}
