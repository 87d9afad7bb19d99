using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An ally's icon button, used in the ally list and as the icon of an origami reward.
/// </summary>
public class UIAllyButton : MonoBehaviour
{
	public Button button;
	public Image icon;
	public Text levelText;
	public RectTransform xpBar;
	public GameObject selectedState;
	public GameObject equippedState;
	public GameObject lockedState;

	public AllyVariant AllyVariant { get; private set; }

	/// <summary>
	/// Display-only icons (rewards, allies not captured yet) cannot be pressed; a locked one shows
	/// the ally as not captured.
	/// </summary>
	public void Init(CharacterVariant variant, bool displayOnly, bool selected, bool locked = false)
	{
		AllyVariant = (AllyVariant)variant;
		button.interactable = !displayOnly;
		selectedState.SetActive(selected);
		equippedState.SetActive(false);
		lockedState.SetActive(locked);
		icon.sprite = AllyVariant.CurrentLevel.Icon;
		RefreshLevel();
		RefreshBar();
	}

	public void RefreshLevel()
	{
		levelText.text = AllyVariant.CurrentTierNum.ToString();
	}

	public void RefreshBar()
	{
		xpBar.localScale = new Vector3(AllyVariant.LevelProgress, 1, 1);
	}

	/// <summary>
	/// The button's press.
	/// </summary>
	public void Select()
	{
		CharacterManager.Inst.ButtonSelected(this);
	}
}
