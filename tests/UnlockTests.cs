/*
 * Checks the free-to-play unlock of the full game through the billing plugin: asking for products,
 * restoring an earlier purchase, buying, and the unlock popup. Start builds the scene, runs it
 * briefly and returns the F2PManager, whose IsAvailable decides which cities can be played.
 * Purchases count as paid only when the id is in NPBinding.Billing.PaidProductIds, so tests add it
 * before buying or restoring. Modals shown are read from ModalManager.Modals.
 */
using System;
using System.Collections.Generic;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.city;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

public class UnlockTests {
    /// <summary>
    /// The one product id the tests request, pay for and check.
    /// </summary>
    private const string PRODUCT_ID = "hc_full_game_unlock";

    private static F2PManager Start() {
        Scene.Build();
        Scene.Run(0.1f);
        return Scene.Application.GetComponent<F2PManager>();
    }

    private static bool IsAvailable(F2PManager p_f2p, string p_cityId) {
        return p_f2p.IsAvailable(GameItemContainer.Instance.GetGameItem<City>(p_cityId));
    }

    [Fact]
    public void StartAsksForProductsAndRestoresEarlierPurchase() {
        Device.New();
        List<BillingProduct> products = null;
        Action<List<BillingProduct>, string> listener = (p_products, p_error) => products = p_products;
        // The event is static. The listener is added before Start, which makes the product
        // request, and removed after it so it cannot capture results in later tests.
        Billing.BillingProductsRequestFinishedEvent += listener;
        NPBinding.Billing.PaidProductIds.Add(PRODUCT_ID);
        F2PManager f2p = Start();
        Billing.BillingProductsRequestFinishedEvent -= listener;

        Assert.Equal(PRODUCT_ID, Assert.Single(products).ProductIdentifier);
        Assert.True(IsAvailable(f2p, "02_reno") && Device.Local().UnlockedFullGame);
        Assert.Empty(ModalManager.Modals);

        // With payment records cleared, the rebuilt scene can only open Reno through the unlock
        // that was saved to the profile.
        NPBinding.Billing.PaidProductIds.Clear();
        PlayerLoop.UnloadScene();
        Scene.Build();
        Assert.True(IsAvailable(Scene.Application.GetComponent<F2PManager>(), "02_reno"));
    }

    [Fact]
    public void LockedGameOffersFreeCitiesAndTheUnlockPopup() {
        Device.New();
        F2PManager f2p = Start();
        Assert.True(IsAvailable(f2p, "01_san_francisco"));
        Assert.False(IsAvailable(f2p, "01_los_angeles"));

        f2p.ShowUnlockPopup();
        Assert.Equal("Unlock the full game", Assert.Single(ModalManager.Modals).Title);

        UserProfilePersistence.Instance.UserProfile.SelectedLanguage = "pt";
        TextLocalization.Init();
        // Setting the language alone is not enough; Init must run again. A key with no entry comes
        // back as itself.
        Assert.Equal(new[] { "Desbloqueie o jogo completo", "no_key" }, new[] { TextLocalization.Localize("unlock_game_title"), TextLocalization.Localize("no_key") });
    }

    [Fact]
    public void BuyGameUnlocksOnlyOncePaid() {
        Device.New();
        F2PManager f2p = Start();
        int unlocks = 0;
        f2p.OnGameUnlock += () => unlocks++;

        f2p.BuyGame();
        Scene.Run(0.1f);
        // An unpaid purchase changes nothing and raises no unlock event.
        Assert.False(IsAvailable(f2p, "01_los_angeles") || Device.Local().UnlockedFullGame);
        Assert.Equal(0, unlocks);

        NPBinding.Billing.PaidProductIds.Add(PRODUCT_ID);
        f2p.BuyGame();
        Scene.Run(0.1f);
        Assert.Equal(1, unlocks);
        Assert.True(IsAvailable(f2p, "01_los_angeles") && Device.Local().UnlockedFullGame);
        ModalManager.Modal modal = Assert.Single(ModalManager.Modals);
        Assert.Equal(new[] { "Full game unlocked", "Every cup and city is open to you now." }, new[] { modal.Title, modal.Text });

        f2p.ShowUnlockPopup();
        // Once the game is unlocked, asking for the unlock popup adds no second modal.
        Assert.Single(ModalManager.Modals);
    }
}
