/*
 * Holds a PlayerLevelCourier on a scene object so it can be found and reassigned.
 */
using UnityEngine;

public class CourierUnityHolder : MonoBehaviour
{
    public PlayerLevelCourier plc;
}
