/*
 * Runs a countdown that, when it ends, randomly marks one store item as free. The state survives
 * restarts in three PlayerPrefs keys: the counting flag, the start time and the chosen index. Init
 * must run first: it resumes a saved countdown, restores a saved free item, or starts a countdown
 * when neither is saved. Update ends an expired countdown and refreshes the text, and
 * OnBoxCollected returns the items to paid and starts the next countdown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DataField;
using UnityEngine;
using UnityEngine.UI;

public class StoreFreeOrigamiBoxTimer : MonoSingleton<StoreFreeOrigamiBoxTimer>
{
	const String IS_COUNTING_DOWN = "free_origami_is_counting_down";
	const String COUNTDOWN_START_TIME = "free_origami_start_time";
	const String FREE_ITEM_INDEX = "free_origimai_free_item_index";
	public Text countdownDisplayText;

	public List<FreeStoreItem> storeItems;

	/// <summary>
	/// Timer duration in seconds and per-item chances, loaded in Init.
	/// </summary>
	PurchaseHandlerDatabase.FreeOrigamiUnlockValues unlockValues;
	DateTime countdownStartTime;
	/// <summary>
	/// Setting it moves the running countdown and saves the new start.
	/// </summary>
	public static DateTime CountdownStartTime
	{
		get { return Inst.countdownStartTime; }
		set
		{
			Inst.countdownStartTime = value;
			PlayerPrefs.SetString(COUNTDOWN_START_TIME, value.ToString(CultureInfo.InvariantCulture));
		}
	}
	bool isCountingDown;
	/// <summary>
	/// -1 means no free item; otherwise an index into storeItems.
	/// </summary>
	int freeItemIndex = -1;

	public GameObject pushNotification;

	bool initialised;

	public void Init()
	{
		Console.Out.WriteLine("[store_free_origami_box] start");

		unlockValues = PurchaseHandlerDatabase.GetFreeOrigamiUnlockValues();

		//get state
		isCountingDown = PlayerPrefs.GetInt(IS_COUNTING_DOWN, 0) == 1;
		if (isCountingDown)
		{
			// Remaining time is recomputed from the saved start, so time spent closed counts.
			countdownStartTime = DateTime.Parse(PlayerPrefs.GetString(COUNTDOWN_START_TIME), CultureInfo.InvariantCulture);
			UpdateDisplayText();
		}
		else
		{
			freeItemIndex = PlayerPrefs.GetInt(FREE_ITEM_INDEX, -1);
			if (freeItemIndex == -1)
			{
				StartCountdown();
			}
			else
			{
				UnlockItem(freeItemIndex);
			}
		}
		
		initialised = true;
	}

	void Update()
	{
		if (!initialised) return;

		if (isCountingDown)
		{
			var secondsElapsted = (int)(DateTime.Now - countdownStartTime).TotalSeconds;
			// Clamped at zero: once the elapsed time reaches timerDuration, the countdown ends on
			// this frame.
			var secondsRemaining = Mathf.Max(0, (int)unlockValues.timerDuration - secondsElapsted);

			if (secondsRemaining == 0)
			{
				StopCountdown();
				isCountingDown = false;
			}
		}

		UpdateDisplayText();
		UpdateLockedItems();
	}

	public void OnBoxCollected()
	{
		StartCountdown();

		// Every item returns to its paid look; nodes left unassigned are skipped.
		for (int i = 0; i < storeItems.Count; i++)
		{
			if (storeItems[i].freeNode) 
                storeItems[i].freeNode.SetActive(false);

            if (storeItems[i].paidNode) 
                storeItems[i].paidNode.SetActive(true);
		}

		UpsightJalrovex.OpenFreeChest();

		freeItemIndex = -1;
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.StoreNew, false);
	}

	void UpdateDisplayText()
	{
		if (countdownDisplayText == null)
		{
			return;
		}

		if (isCountingDown)
		{
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeBoxAvailable, false);
			// While counting, the notification shows only past story level 9 and before the store
			// notification has been seen.
			pushNotification.SetActive(SaveData.StoryLevel > 9 && !NUF.Inst.StoreNotificationShown);
			var secondsElapsted = (int)(DateTime.Now - countdownStartTime).TotalSeconds;
			var secondsRemaining = Mathf.Max(0, (int)unlockValues.timerDuration - secondsElapsted);
			// 3725 seconds splits into 1 hour, 2 minutes and 5 seconds, shown as 1:02:05; 125
			// seconds is shown as 02:05 with no hour.
			var hours = secondsRemaining / 3600;
			var minutes = (secondsRemaining - hours * 3600) / 60;
			var seconds = secondsRemaining - (hours * 3600) - (minutes * 60);

			if (hours > 0)
			{
				countdownDisplayText.text = string.Format("{0}:{1:D2}:{2:D2}", hours, minutes, seconds);
			}
			else
			{
				countdownDisplayText.text = string.Format("{0:D2}:{1:D2}", minutes, seconds);
			}

		}
		else
		{
			countdownDisplayText.text = string.Empty;
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FreeBoxAvailable, true);
			pushNotification.SetActive(true);
		}
	}

	public bool IsUnlockAvailable()
	{
		return freeItemIndex != -1;
	}

	void StartCountdown()
	{
		Console.Out.WriteLine("[store_free_origami_box] start countdown");
		countdownStartTime = DateTime.Now;
		isCountingDown = true;

		PlayerPrefs.SetInt(IS_COUNTING_DOWN, 1);
		PlayerPrefs.SetString(COUNTDOWN_START_TIME, countdownStartTime.ToString());

		// schedule notification
		var notificationTime = countdownStartTime.AddSeconds(unlockValues.timerDuration);

		// The notification is scheduled for the moment the countdown will end.
		Notifications.ScheduleFreeBitBoxNotification(notificationTime);

		UpdateDisplayText();
	}

	void StopCountdown()
	{
		PlayerPrefs.SetInt(IS_COUNTING_DOWN, 0);
		isCountingDown = false;

		var randomValue = UnityEngine.Random.value;

		// Treats the chances as a cumulative table: with 0.5, 0.3, 0.2 and a roll of 0.7, the
		// first test fails, 0.2 remains, and index 1 is chosen. A roll above the sum unlocks
		// nothing.
		for (int i = 0; i < unlockValues.chances.Length; i++)
		{
			if (randomValue <= unlockValues.chances[i])
			{
				UnlockItem(i);
				break;
			}

			randomValue -= unlockValues.chances[i];
		}
	}

	void UnlockItem(int index)
	{
		// Saved so Init can restore the free item after a restart.
		freeItemIndex = index;
		PlayerPrefs.SetInt(FREE_ITEM_INDEX, index);

		storeItems[index].freeNode.SetActive(true);
		storeItems[index].paidNode.SetActive(false);
		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.StoreNew, PlayerPrefs.GetInt("StoryLevel", 0) > 9);
	}
		
	void UpdateLockedItems()
	{
		if (freeItemIndex < 0 || freeItemIndex >= storeItems.Count)
		{
			return;
		}

		// Reapplies the unlock on any frame where the chosen item's free node is off.
		if (storeItems[freeItemIndex].freeNode.activeSelf)
		{
			return;
		}

		UnlockItem(freeItemIndex);
	}

	[Serializable]
	public class FreeStoreItem
	{
		public GameObject paidNode;
		public GameObject freeNode;
	}
}
