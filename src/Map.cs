using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world map: one scroll (a MapArt prefab) per chapter, the groups of map interface around it
/// and the looks of the level nodes.
/// </summary>
public class Map : MonoSingleton<Map>
{
	/// <summary>
	/// Indexes uiElementAnims.
	/// </summary>
	public enum UiElement
	{
		Back,
		MainCurrency,
		MapCurrency,
		Bottom,
		Boxes,
		Fpp
	}

	/// <summary>
	/// Names of the chapters' MapArt prefabs, which all sit in the main environment bundle so that
	/// every chapter's nodes are known before its own bundles are downloaded.
	/// </summary>
	public string[] mapScrollNames;
	public Transform mapHolder;
	public Animator anim;
	public Animator[] uiElementAnims;
	public Sprite bossIcon;
	public Sprite bossIconDisabled;
	public Sprite[] levelTypeIcons;
	public Sprite[] levelTypeIconsDisabled;
	public Color[] levelTypeColours;
	public Color levelNodeColorDisabled;
	public float colourLerpTime;
	public GameObject currentPointer;

	public static MapArt[] MapScrolls { get; set; }
	public Transform MapInstance { get; private set; }
	public bool MapOn { get; private set; }
	public bool PreGameOn { get; set; }
	public int TotalStars { get { return Levels.LevelLookup.Values.Sum(l => SaveData.GetLevelStars(l.number)); } }

	public void Init()
	{
		foreach (MapArt art in MapScrolls) art.Init();
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, TotalStars.ToString());
	}

	public MapArt GetScrollArt(int chapterIndex)
	{
		return RemoteOTA.MainEnvironmentBundle.LoadAsset<GameObject>(mapScrollNames[chapterIndex]).GetComponent<MapArt>();
	}

	/// <summary>
	/// Opens a chapter whose bundles are ready; the map reopens on it after a level. A chapter whose
	/// stars are not reached stays shut and shows the stars it needs.
	/// </summary>
	public void SelectChapter(int chapterIndex)
	{
		if (TotalStars < MapScrolls[chapterIndex].starsToUnlock)
		{
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.StarsRequired, MapScrolls[chapterIndex].starsToUnlock.ToString());
			return;
		}
		Game.Inst.currentChapter = SaveData.PrevChapter = chapterIndex;
		SaveData.PrevUnlockedChapters = Levels.Inst.UnlockedChapters;
		PanelManager.Inst.Transition(PanelID.Map, "Scroll_Idle");
		OpenScroll();
		ShowBackUi();
		ShowBottomUi();
		ShowBoxesUi();
		ShowMapCurrencyUi();
	}

	/// <summary>
	/// A newly downloaded chapter opens at once if its stars are reached.
	/// </summary>
	public void UnlockChapter(int chapterIndex)
	{
		SelectChapter(chapterIndex);
	}

	/// <summary>
	/// Shows the current chapter's scroll and sets up each of its level nodes.
	/// </summary>
	public void OpenScroll()
	{
		DestroyMapInstance();
		MapInstance = Pooling.Instantiate(MapScrolls[Game.Inst.currentChapter].gameObject, mapHolder);
		MapArt art = MapInstance.GetComponent<MapArt>();
		art.Init();
		foreach (MapNode node in art.nodes) node.Init();
		if (FacebookJalrovex.isLoggedIn) JalrovexSocial.Inst.OnMapLoaded(Game.Inst.currentChapter, art);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.ChapterName, art.chapterName);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TotalStars, TotalStars.ToString());
		MapOn = true;
		PreGameOn = false;
		// The back button closes the open scroll (Controls.CheckBackButton).
		UI.Inst.PrevNavPanel = "Map";
		// The one-time kicker after a promo purchase comes first; ShowPopup waits until it has shown.
		if (SaveData.ShowKickerOnMapOpen)
		{
			SaveData.ShowKickerOnMapOpen = false;
			MonoSingleton<PromoLadder>.Inst.SetKickerStoreItem();
			PanelManager.Inst.Transition(PanelID.FPPKicker, "On");
		}
		else if (SaveData.ShowPromoPackOnMapOpen)
		{
			SaveData.ShowPromoPackOnMapOpen = false;
			MonoSingleton<PromoLadder>.Inst.ShowPopup();
		}
	}

	public void DestroyMapInstance()
	{
		if (MapInstance)
		{
			JalrovexSocial.OnMapDestroyed();
			Pooling.Destroy(MapInstance.gameObject);
		}
		MapInstance = null;
	}

	/// <summary>
	/// Back from the level select returns to the scroll; back from the scroll closes it.
	/// </summary>
	public void Back()
	{
		if (PreGameOn)
		{
			PanelManager.Inst.Transition(PanelID.LevelSelect, "Off");
			NUF.Inst.CloseAllNuf();
			Levels.LevelSelected = PreGameOn = false;
			anim.Play("Scroll_Idle", 0, 0f);
			ShowBottomUi();
			ShowBoxesUi();
			ShowMapCurrencyUi();
			return;
		}
		anim.SetTrigger("ScrollOut");
		DestroyMapInstance();
		MapOn = false;
		HideBackUi();
	}

	public void ShowUi(UiElement element)
	{
		uiElementAnims[(int)element].SetTrigger("On");
	}

	public void HideUi(UiElement element)
	{
		uiElementAnims[(int)element].SetTrigger("Off");
	}

	/// <summary>
	/// Hides every group of map interface, except the back button when keepBack is set.
	/// </summary>
	public void HideAllUi(bool keepBack)
	{
		for (int i = keepBack ? 1 : 0; i < uiElementAnims.Length; i++) uiElementAnims[i].SetTrigger("Off");
	}

	public void ShowBackUi() { ShowUi(UiElement.Back); }
	public void HideBackUi() { HideUi(UiElement.Back); }
	public void ShowMainCurrencyUi() { ShowUi(UiElement.MainCurrency); }
	public void HideMainCurrencyUi() { HideUi(UiElement.MainCurrency); }
	public void ShowMapCurrencyUi() { ShowUi(UiElement.MapCurrency); }
	public void HideMapCurrencyUi() { HideUi(UiElement.MapCurrency); }
	public void ShowBottomUi() { ShowUi(UiElement.Bottom); }
	public void HideBottomUi() { HideUi(UiElement.Bottom); }
	public void ShowBoxesUi() { ShowUi(UiElement.Boxes); }
	public void HideBoxesUi() { HideUi(UiElement.Boxes); }
	public void ShowMapFpp() { ShowUi(UiElement.Fpp); }
	public void HideMapFpp() { HideUi(UiElement.Fpp); }
}
