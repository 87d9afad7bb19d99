/*
 * Relays a buy-tickets button press to UpsightJalrovex.TappedBuyTickets.
 */
using UnityEngine;

public class AnalyticsOnButtonPress : MonoBehaviour
{
    public void BuyTicketsPressed() {
        UpsightJalrovex.TappedBuyTickets();
    }
}
