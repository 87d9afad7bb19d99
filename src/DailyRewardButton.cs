/*
 * Shows one daily reward in a UI slot as a box sprite, a pooled ally icon, or a currency or boost
 * sprite with quantity, and passes claim clicks to the DailyRewards singleton.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardButton : MonoBehaviour {
	
	public Animator anim;
	public Image boxImg;
    public Transform allyIconHolder;
	public Image currencyImg;
	public Text quantityText;
    public UIAllyButton CurrentIcon { get; private set; }
	
	public void SetItem (Item item) {
		// The previous pooled icon is returned first, so repeated SetItem calls do not stack icons
		// in the holder.
		if (CurrentIcon) {
			Pooling.Destroy(CurrentIcon.gameObject);
			CurrentIcon = null;
		}
		
		boxImg.gameObject.SetActive(item.IsBox);
        allyIconHolder.gameObject.SetActive(item.IsOrigami);
        currencyImg.gameObject.SetActive(item.IsCurrency || item.IsBoost);
		if (item.IsCurrency || item.IsBoost) {
			// The sprite is picked by the item type's integer value, so rewardSprites needs an
			// entry at each such index.
			currencyImg.sprite = MonoSingleton<DailyRewards>.Inst.rewardSprites[(int)item.type];
			// For example, quantity 5 shows "x5".
			quantityText.text = "x" + item.quantity;
		}
		else if (item.IsBox) {
			boxImg.sprite = MonoSingleton<DailyRewards>.Inst.rewardSprites[(int)item.type];
		}
        else if (item.IsOrigami) {
            CurrentIcon = Pooling.Instantiate(MonoSingleton<CharacterManager>.Inst.allyButtonPrefab, allyIconHolder, null, null, null).GetComponent<UIAllyButton>();
            CurrentIcon.Init(item.OrigamiAlly, true, false, false);
            // A zero anchored position places the icon at the holder's anchor point.
            CurrentIcon.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }
	}
	
	public void ClaimItem () {
		MonoSingleton<DailyRewards>.Inst.ClaimReward();
	}
}
