/*
 * Store panel with tabs for DLC, gold and other purchases. Each tab setter records the type and
 * calls UpdateScreen, which clears buttonNest, highlights the tab and stacks purchase buttons
 * built from Unibiller's items; it shows an error alert when the nest has no buttons or the store
 * is not initialised. Clicking a button shows the loading indicator and starts a purchase. The
 * Unibiller events subscribed in Start hide the indicator when a purchase ends and report restore
 * results.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GetGoldScreen : MonoBehaviour
{
    /// <summary>
    /// Vertical pixels between stacked buttons.
    /// </summary>
    private const float ButtonGap = 1f;

    public GameObject goldButtonPrefab;

    public GameObject dlcButtonPrefab;

    public GameObject restoreButton;

    public Transform buttonNest;

    /// <summary>
    /// Y for the next button; reset to 0 on each rebuild and lowered after each button.
    /// </summary>
    private float buttonY;

    public List<UISprite> tabs;

    /// <summary>
    /// The current tab; its enum value is also used as the index into tabs.
    /// </summary>
    private PurchaseType purchacetype;

    public void SetDLC()
    {
        purchacetype = PurchaseType.DLC;
        UpdateScreen();
    }

    public void SetGold()
    {
        purchacetype = PurchaseType.GOLD;
        UpdateScreen();
    }

    public void SetOther()
    {
        purchacetype = PurchaseType.OTHER;
        UpdateScreen();
    }

    private void Start()
    {
        Unibiller.onPurchaseCompleteEvent += Unibiller_onPurchaseCompleteEvent;
        Unibiller.onPurchaseCancelled += this.PurchaseOperationEnded;
        Unibiller.onPurchaseDeferred += this.PurchaseOperationEnded;
        Unibiller.onPurchaseFailed += this.PurchaseOperationEnded;
        Unibiller.onTransactionsRestored += this.RestorePurchasesCompleted;
    }

    private void OnEnable()
    {
        UpdateScreen();
    }

    private void UpdateScreen()
    {
        buttonY = 0f;
        buttonNest.DestroyAllChildren();

        // The cast relies on DLC, GOLD and OTHER being 0, 1 and 2, matching the tab order.
        ChangeTab((int)purchacetype);

        if (purchacetype == PurchaseType.DLC)
        {
            restoreButton.SetActive(false);
            // Owned expansions are added first with a purchased label; AddButton's duplicate check
            // then keeps the store loop from listing them again.
            MagazineInfo.Article expansion005 = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").GetMagazines().Find(X => X.content[0] == "expansion005");
            if (expansion005 != null && GameManager.Instance.IsMagazineContentUnlocked(expansion005.id))
            {
                AddButton("expansion005", Language.Get("GetGold_Purchased", "Interface"));
            }
            MagazineInfo.Article expansion006 = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").GetMagazines().Find(X => X.content[0] == "expansion006");
            if (expansion006 != null && GameManager.Instance.IsMagazineContentUnlocked(expansion006.id))
            {
                AddButton("expansion006", Language.Get("GetGold_Purchased", "Interface"));
            }
            var allNonConsumable = Unibiller.AllNonConsumablePurchasableItems;
            var orderedByPrice = allNonConsumable.OrderBy(X => X.priceInLocalCurrency);
            foreach (PurchasableItem purchasableItem in orderedByPrice)
            {
                bool show = purchasableItem.AvailableToPurchase;
                // In the editor each item is shown whether or not it is available.
                show |= Application.isEditor;
                if (show && !InAppDetails.IsGoldPurchase(purchasableItem.Id))
                {
                    // Only the two expansions get DLC buttons; other non-consumables are passed
                    // over.
                    if (purchasableItem.Id == "expansion005" || purchasableItem.Id == "expansion006")
                    {
                        this.AddButton(purchasableItem.Id, purchasableItem.localizedPriceString);
                    }
                }
            }
        }
        else if (purchacetype == PurchaseType.GOLD)
        {
            this.restoreButton.SetActive(false);
            var allConsumable = Unibiller.AllConsumablePurchasableItems;
            var orderedByPrice = allConsumable.OrderBy(X => X.priceInLocalCurrency);
            foreach (PurchasableItem purchasableItem in orderedByPrice)
            {
                bool show = purchasableItem.AvailableToPurchase;
                show |= Application.isEditor;
                // The gold tab takes only consumables that are gold packs.
                if (show && InAppDetails.IsGoldPurchase(purchasableItem.Id))
                {
                    this.AddButton(purchasableItem.Id, purchasableItem.localizedPriceString);
                }
            }
        }
        // The alert appears when the nest has no buttons or the store is not initialised.
        if (buttonNest.childCount == 0 || !Unibiller.Initialised)
        {
            var options = new Popup.AlertOptions();
            options.Title(Language.Get("Error_Popup_Title"))
                .Message(Language.Get("GetGold_NetworkError"));
            PopupAlert.Show(options);
        }

    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// Marks the tab at index as selected and all others as unselected; an index outside the list
    /// leaves every tab unselected.
    /// </summary>
    private void ChangeTab(int index)
    {
        for (int i = 0; i < tabs.Count; ++i)
        {
            if (index == i)
            {
                tabs[i].spriteName = "characterwindow_titlecenter_selected";
            }

            else
            {
                tabs[i].spriteName = "characterwindow_titlecenter_unselected";
            }
        }
    }

    private void Unibiller_onPurchaseCompleteEvent(PurchaseEvent obj)
    {
        // PurchaseOperationEnded ignores its argument, so null is enough.
        PurchaseOperationEnded(null);
    }

    private void PurchaseOperationEnded(PurchasableItem obj)
    {
        ScreenHelper.Instance.GetScreen("Panel-LoadingIndicator").SetActive(false);
    }

    /// <summary>
    /// Creates a button under buttonNest at buttonY and lowers buttonY by the button's background
    /// height plus ButtonGap, plus 20 for expansions. With a 100 px background, an expansion button
    /// at 0 puts the next one at -121 and a gold button puts it at -101.
    /// </summary>
    private void AddButton(string id, string price)
    {
        GetGoldButton button;
        int paddingExtra = 0;
        if (purchacetype == PurchaseType.DLC)
        {
            // Returns early for ids already present, which keeps owned expansions from appearing
            // twice.
            if (buttonNest.FindChild(id) != null)
            {
                return;
            }
            button = dlcButtonPrefab.Instantiate<GetGoldButton>(buttonNest, default(Vector3));
            if (id == "expansion005")
            {
                button.name = id;
                button.productName.text = "Fist of +1 Fury";
                button.icon.spriteName = "expansion_shopimage_1";
                button.icon.MakePixelPerfect();
                paddingExtra += 20;
            }
            else if (id == "expansion006")
            {
                button.name = id;
                button.productName.text = "Here Be Dragons";
                button.icon.spriteName = "expansion_shopimage_2";
                button.icon.MakePixelPerfect();
                paddingExtra += 20;
            }
            else
            {
                Destroy(button);
                return;
            }
        }
        else
        {
            button = goldButtonPrefab.Instantiate<GetGoldButton>(buttonNest, default(Vector3));
            // Gold buttons take their icon and gold amount from InAppDetails; the amount is
            // formatted for reading and placed in the localized pack name.
            button.icon.spriteName = InAppDetails.SpriteFor(id);
            string gold = Helper.NumberToHuman(InAppDetails.HowMuchGoldFor(id));
            button.productName.text = Language.GetWithParams("GetGold_PackName", "Interface", gold);
        }
        button.productPrice.text = price;
        button.transform.SetLocalY(buttonY);
        buttonY -= button.background.height + ButtonGap + paddingExtra;

        // The handlers capture id, so each button buys or describes its own item.
        UIEventListener.Get(button.gameObject).onClick = (X) => this.ButtonClicked(id);
        if (button.moreinfo != null)
        {
            UIEventListener.Get(button.moreinfo.gameObject).onClick = (X) => this.MoreInfo(id);
        }
    }

    /// <summary>
    /// Opens the magazine panel and shows the entry tied to the expansion; any other id only opens
    /// the panel.
    /// </summary>
    private void MoreInfo(string id)
    {
        ScreenHelper.Instance.Trigger(PanelStates.Magazine);
        if (id == "expansion005")
        {
            ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").ShowMagazine(2);
        }
        else if (id == "expansion006")
        {
            ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").ShowMagazine(3);
        }
    }

    private void ButtonClicked(string unibill_id)
    {
        // PurchaseOperationEnded hides the loading indicator when a purchase completes, is
        // cancelled, is deferred or fails.
        ScreenHelper.Instance.GetScreen("Panel-LoadingIndicator").SetActive(true);
        // Outside Android and iPhone the two expansions are unlocked locally without going through
        // the store, and the panel then closes.
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            if (unibill_id == "expansion005")
            {
                MagazineInfo.Article expansion005 = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").GetMagazines().Find(X => X.content[0] == "expansion005");
                if (expansion005 != null)
                {
                    GameManager.Instance.AddMagazineContentUnlocked(expansion005.id);
                    expansion005.Unlocked();
                }
                this.Close();
                return;
            }
            else if (unibill_id == "expansion006")
            {
                MagazineInfo.Article expansion006 = ScreenHelper.Instance.GetScreen<MagazineScreen>("Panel-Magazine").GetMagazines().Find(X => X.content[0] == "expansion006");
                if (expansion006 != null)
                {
                    GameManager.Instance.AddMagazineContentUnlocked(expansion006.id);
                    expansion006.Unlocked();
                }
                this.Close();
                return;
            }
        }
        // A non-consumable with a recorded purchase is unlocked directly instead of being bought
        // again.
        if (Unibiller.GetPurchasableItemById(unibill_id).PurchaseType == global::PurchaseType.NonConsumable && Unibiller.GetPurchaseCount(unibill_id) > 0)
        {
            GameManager.Instance.UnlockExpansion(Unibiller.GetPurchasableItemById(unibill_id).Id);
            this.Close();
        }
        else
        {
            Unibiller.initiatePurchase(unibill_id, string.Empty);
        }
    }

    /// <summary>
    /// Opens the store from any other panel and closes it when it is already open.
    /// </summary>
    internal void StatusBarButtonClicked()
    {
        if (ScreenHelper.Instance.CurrentPanelState != PanelStates.GetGold)
        {
            ScreenHelper.Instance.Trigger(PanelStates.GetGold);
        }
        else
        {
            this.Close();
        }
    }

    public void Close()
    {
        ScreenHelper.Instance.Trigger(PanelStates.Back);
    }

    public enum PurchaseType
    {
        DLC,
        GOLD,
        OTHER
    }

    public void RestorePurchasesCompleted(bool success)
    {
        // The alert text depends only on the success flag that the restore event passes in.
        string title = !success ? Language.Get("GetGold_Unavailable_Title") : Language.Get("GetGold_Restored");
        string message = !success ? Language.Get("GetGold_Restore_Error") : Language.Get("System_Restore_Success");
        var options = new Popup.AlertOptions();
        options.Title(title)
            .Message(message);
        PopupAlert.Show(options);
    }

    /// <summary>
    /// The panel closes at once; the outcome arrives later through onTransactionsRestored, which
    /// Start subscribes to.
    /// </summary>
    public void RestorePurchases()
    {
        Unibiller.restoreTransactions();
        this.Close();
    }
}
