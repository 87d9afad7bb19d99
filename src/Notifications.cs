/*
 * Stores the header and body text for two local notifications, an energy recharge and a free box,
 * each editable on the component. The static schedule calls pass the matching text pair and a fire
 * time through the singleton instance to one private method. That method writes only a fixed
 * console line and does not use its arguments.
 */
using UnityEngine;
using System;

public class Notifications : MonoSingleton<Notifications>
{

    [Header("Energy")]
    public string rechargeCompleteHeaderText = "Recharge Complete Header";
    public string rechargeCompleteBodyText = "Your origami paper is fully stocked.  Continue the adventure!";

    [Header("Box")]
    public string freeBoxAvailableHeaderText = "Free Box Available Header";
    public string freeBoxAvailableBodyText = "Your FREE Origami Box is ready!  I wonder what's inside?";

    void Start()
    {

    }

    /// <summary>
    /// Reads both strings from Inst at call time, so edits to the component's fields change the
    /// text passed on.
    /// </summary>
    public static void ScheduleFreeBitBoxNotification(DateTime fireDate)
    {
        Inst.ScheduleNotification(Inst.freeBoxAvailableHeaderText, Inst.freeBoxAvailableBodyText, fireDate);
    }

    public static void ScheduleEnergyRechargeCompleteNotification (DateTime fireDate)
    {
        Inst.ScheduleNotification (Inst.rechargeCompleteHeaderText, Inst.rechargeCompleteBodyText, fireDate);
    }

    public static void CancelEnergyRechargeCompleteNotifications ()
    {

    }

    private void ScheduleNotification(string header, string body, DateTime fireDate)
    {
        Console.Out.WriteLine ("[notifications] here");
    }

    private void CancelNotificationsOfType(string headerText)
    {
                    
    }
}
