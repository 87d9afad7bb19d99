/*
 * Displays one reward item on a UI button and forwards claim presses. SetItem first releases any
 * pooled ally icon left from the previous item, then turns on only the visual matching the item's
 * kind (box, ally icon or currency image) and fills in its sprite, quantity and price. ClaimItem
 * sends the claim to DailyRewards while its popup is active, otherwise to EasterHunt.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardButton : MonoBehaviour
{
    public Animator anim;
    public Image boxImg;
    public Transform allyIconHolder;
    public Image currencyImg;
    public Text quantityText;
    public Text priceText;

    public UIAllyButton CurrentIcon { get; private set; }
    public Item CurrentItem { get; private set; }

    public void SetItem(Item item)
    {
        CurrentItem = item;

        // Releasing the old icon first keeps repeated SetItem calls from stacking ally icons in
        // the holder.
        if (CurrentIcon)
        {
            Pooling.Destroy(CurrentIcon.gameObject);
            CurrentIcon = null;
        }

        boxImg.gameObject.SetActive(item.IsBox);
        allyIconHolder.gameObject.SetActive(item.IsOrigami);
        currencyImg.gameObject.SetActive(item.IsCurrency || item.IsBoost);

        if (item.IsCurrency || item.IsBoost)
        {
            // The sprite is looked up by the item type's integer value, so rewardSprites must be
            // ordered to match that enum.
            currencyImg.sprite = DailyRewards.Inst.rewardSprites[(int)item.type];
            quantityText.text = "x" + item.quantity;
        }
        else if (item.IsBox)
        {
            boxImg.sprite = DailyRewards.Inst.rewardSprites[(int)item.type];
        }
        else if (item.IsOrigami)
        {
            CurrentIcon = Pooling.Instantiate(CharacterManager.Inst.allyButtonPrefab, allyIconHolder).GetComponent<UIAllyButton>();
            CurrentIcon.Init(item.OrigamiAlly, true, false, false);
            // A pooled icon may keep an old position, so it is reset to sit on the holder's
            // anchors.
            CurrentIcon.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        // Buttons without a price label skip the cost.
        if (priceText)
        {
            priceText.text = item.cost.ToString();
        }
    }

    public void ClaimItem()
    {
        // To not make a whole new component with the same functionality just destinguish which button calls the claiming
        if (DailyRewards.PopupActive)
        {
            DailyRewards.Inst.ClaimReward();
        }
        else
        {
            EasterHunt.Inst.ClaimReward();
        }
    }
}
