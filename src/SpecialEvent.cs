/*
 * Parses the event description held in the static Data string and applies it across the UI. The
 * first six lines give the event code, character rarity and code, and shader name, texture and
 * colour. Each later line is a keyed asset entry, routed by its first letter to sprite, texture,
 * text, box, colour or popup handling. Results are kept in static properties so other code can
 * read them without the instance, and a deferred popup is shown once PanelManager is initialised.
 */
using System.Collections;
using System.Collections.Generic;
using DataField;
using CustomUtils;
using System;
using ZaldaRen;
using UnityEngine;
using UnityEngine.UI;

public class SpecialEvent : MonoSingleton<SpecialEvent>
{
	public bool debugDisable;
	public Transform popupHolder;

	public bool Initialised { get; private set; }

	public static string EventCode { get; set; }
	public static string Data { get; set; }

	public static int CharacterRarity { get; set; }
	public static string CharacterCode { get; set; }
	public static Shader EventShader { get; private set; }
	public static Texture ShaderTexture { get; private set; }
	public static Color? ShaderColor { get; private set; }
	/// <summary>
	/// An empty code, including one forced by debugDisable in Init, means no event.
	/// </summary>
	public static bool EventActive { get { return EventCode != string.Empty; } }
	public static bool EventUsesCurrency { get; private set; }
	public static bool ShaderDisabled { get; set; }
	public static Dictionary<ImageField.DataField, Sprite> SpriteLookup { get; private set; }
	public static Dictionary<Rarity, GameObject> BoxLookup { get; private set; }

	string shaderName, shaderTextureName, shaderColourHex;

	GameObject popupPrefab;
	Transform popupT;

	public void Init()
	{
		ShaderColor = null;
		ShaderDisabled = false;
		// Data must be set before Init runs. Each line is read as 'key,value', so an active event
		// needs at least six lines.
		var lines = Data.Split('\n');
		EventCode = lines[0].Split(',')[1].Trim();

		if (debugDisable)
		{
			EventCode = string.Empty;
		}

		if (EventActive)
		{
			CharacterCode = lines[2].Split(',')[1].Trim();
			if (CharacterCode != string.Empty)
			{
				CharacterRarity = int.Parse(lines[1].Split(',')[1]);
			}

			shaderName = lines[3].Split(',')[1].Trim();
			shaderTextureName = lines[4].Split(',')[1].Trim();
			shaderColourHex = lines[5].Split(',')[1].Trim();

			// Both lookups are rebuilt only for an active event; with no event they keep what an
			// earlier Init left.
			SpriteLookup = new Dictionary<ImageField.DataField, Sprite>();
			BoxLookup = new Dictionary<Rarity, GameObject>();
			for (int l = 6; l < lines.Length; l++)
			{
				var parts = lines[l].Split(',');
				// Blank lines are skipped. Substring(2) drops the first two characters of the key,
				// and the rest must name an enum member exactly or Enum.Parse throws.
				if (parts[0] == string.Empty) continue;

				switch (parts[0][0])
				{
					case 'I':
						var imageField = (ImageField.DataField)Enum.Parse(typeof(ImageField.DataField), parts[0].Substring(2));
						var spr = RemoteOTA.GetSprite(parts[1].Trim());
						// Dictionary.Add throws on a repeated key, so each image field, and below
						// each rarity, may appear once.
						SpriteLookup.Add(imageField, spr);
						UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(imageField, spr);

						if (imageField == ImageField.DataField.SPECIAL_EventCurrencyIcon)
						{
							EventUsesCurrency = true;
						}
						break;

					case 'T':
						UiHookup<TextureField.DataField, Renderer, Texture>.UpdateUiElement((TextureField.DataField)Enum.Parse(typeof(TextureField.DataField), parts[0].Substring(2)), RemoteOTA.GetTexture(parts[1].Trim()));
						break;

					case 'S':
						// Text values are passed untrimmed.
						UiHookup<TextField.DataField, Text, string>.UpdateUiElement((TextField.DataField)Enum.Parse(typeof(TextField.DataField), parts[0].Substring(2)), parts[1]);
						break;

					case 'B':
						var rar = (Rarity)Enum.Parse(typeof(Rarity), parts[0].Substring(2));
						var box = RemoteOTA.GetPrefab(parts[1].Trim());
						BoxLookup.Add(rar, box);
						break;

					case 'C':
						var colField = (ColourField.DataField)Enum.Parse(typeof(ColourField.DataField), parts[0].Substring(2));
						var col = parts[1].Trim().HexToColor();
						UiHookup<ColourField.DataField, Graphic, Color?>.UpdateUiElement(colField, col);

						break;

					case 'P':
						// A non-empty fourth field defers the prefab to ShowPopup, and only the
						// last such entry is kept. Otherwise the prefab is instantiated hidden
						// right away.
						if (parts[3].Trim() != string.Empty)
						{
							popupPrefab = RemoteOTA.GetPrefab(parts[1].Trim());
						}
						else
						{
							InstantiatePopup(RemoteOTA.GetPrefab(parts[1].Trim()));
						}

						break;
				}
			}

			if (shaderName != string.Empty)
			{
				EventShader = RemoteOTA.GetShader(shaderName);
				if (shaderTextureName != string.Empty)
				{
					ShaderTexture = RemoteOTA.GetTexture(shaderTextureName);
				}

				if (shaderColourHex != string.Empty)
				{
					ShaderColor = shaderColourHex.HexToColor();
				}
			}
		
			// The popup uses PanelManager's panels and transitions, so showing waits for
			// Initialized.
			StartCoroutine(EdUtils.WaitForCondition(() =>  PanelManager.Inst.Initialized, ShowPopup));
		}

		SaveData.PrevEventData = Data;
		SaveData.PrevEventName = EventCode;
		
		Initialised = true;
	}

	void ShowPopup()
	{
		StartCoroutine(ShowPopupCr());
	}

	/// <summary>
	/// Waits a frame so hookups on the instance can register, then for remote content. The
	/// PlayerPrefs-backed S_LastEventPopupShown opens the panel once per event code and leaves it
	/// hidden on later launches.
	/// </summary>
	IEnumerator ShowPopupCr()
	{
		//Instantiate popup
		if (!popupPrefab) yield break;

		popupT = InstantiatePopup(popupPrefab);

		yield return null; //Wait for hookups

		//Wait for remote content init
		yield return StartCoroutine(EdUtils.WaitForConditionForDuration(() => RemoteOTA.InitComplete, 0.2f));

		//Compare strings. if not matching show, otherwise dont.
		if (S_LastEventPopupShown != EventCode)
		{
			PanelManager.Inst.Transition(PanelID.SpecialEvent, "On");
			S_LastEventPopupShown = EventCode;
		}
		else
		{
			popupT.gameObject.SetActive(false);
		}
	}

	Transform InstantiatePopup(GameObject prefab)
	{
		// Passing false to SetParent keeps the prefab's local layout under popupHolder. The Panel
		// is registered with PanelManager and left inactive for a transition to open.
		var popup = Instantiate(prefab).transform;
		popup.SetParent(popupHolder, false);

		PanelManager.Inst.Panels.Add(popup.GetComponent<Panel>());
		popup.gameObject.SetActive(false);
		return popup;
	}

	public static string S_LastEventPopupShown
	{
		get { return PlayerPrefs.GetString("S_LastEventPopupShown", string.Empty); }
		set { PlayerPrefs.SetString("S_LastEventPopupShown", value); }
	}
}
