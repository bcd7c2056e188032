/*
 * Gates content behind a one-time full-game purchase. On wake it asks the billing plugin for the
 * configured products, restores earlier transactions and loads the saved unlock flag. While
 * enabled it listens to billing events and unlocks when a transaction reports purchased or
 * restored. The unlock is saved to the user profile and announced through OnGameUnlock; until
 * then, only cities listed as free count as available.
 */
using UnityEngine;
using System.Collections.Generic;
using VoxelBusters.NativePlugins;
using com.branevia.retroracers.model.item.game.city;
using Branevia.Utilities;
using UnityEngine.EventSystems;

internal class F2PManager : MonoBehaviour {
    /// <summary>
    /// Its click entries are fired directly to bring up the purchase prompt.
    /// </summary>
    [SerializeField]
    private EventTrigger m_callTrigger;

    [SerializeField]
    private List<string> m_freeCups;

    [SerializeField]
    private List<string> m_freeCities;

    [SerializeField]
    private List<string> m_freeRaces;

    /// <summary>
    /// Loaded from the saved profile in Awake and set to true only by UnlockGame; nothing here sets
    /// it back to false.
    /// </summary>
    private bool m_gameUnlocked;
    private List<BillingProduct> m_products;
    public event System.Action OnGameUnlock;

    /// <summary>
    /// Restore results are reported through TransactionFinishedEvent, whose handler is attached in
    /// OnEnable.
    /// </summary>
    private void Awake()
    {
        m_products = NPSettings.Billing.Products;
        NPBinding.Billing.RequestForBillingProducts(m_products);
        NPBinding.Billing.RestoreCompletedTransactions();


        TextLocalization.Init();
        m_gameUnlocked = UserProfilePersistence.Instance.UserProfile.UnlockedFullGame;
    }

    private void OnEnable() {
        Billing.BillingProductsRequestFinishedEvent += BillingProductsRequestFinishedEvent;
        Billing.TransactionFinishedEvent += TransactionFinishedEvent;
    }

    private void OnDisable() {
        Billing.BillingProductsRequestFinishedEvent -= BillingProductsRequestFinishedEvent;
        Billing.TransactionFinishedEvent -= TransactionFinishedEvent;
    }

    /// <summary>
    /// Passing null as event data fires the trigger's click entries as if the user had tapped it;
    /// once the game is unlocked, nothing happens.
    /// </summary>
    internal void ShowUnlockPopup(){
        if (!m_gameUnlocked){
            m_callTrigger.OnPointerClick(null);
        }        
    }

    internal void BuyGame( ){
        Debug.Log("[F2PManager] Buying product...");
        // The outcome of the purchase arrives later through TransactionFinishedEvent, not as a
        // return value.
        NPBinding.Billing.BuyProduct("hc_full_game_unlock");
    }

    /// <summary>
    /// Every city counts once the game is unlocked; otherwise the city's item id must exactly match
    /// an entry in the free list (ordinal, case-sensitive comparison).
    /// </summary>
    internal bool IsAvailable(City p_city)
    {
        if (m_gameUnlocked){
            return true;
        }

        for (int i = 0; i < m_freeCities.Count; i++){
            if (m_freeCities[i].Equals(p_city.ItemId)){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs only once: the flag guard turns repeated purchase or restore events into no-ops, so
    /// listeners and the saved profile are updated a single time. Restores pass false so no popup
    /// appears for an earlier purchase.
    /// </summary>
    private void UnlockGame(bool p_showPopup = true){
        if (!m_gameUnlocked){
            m_gameUnlocked = true;
            OnGameUnlock.SafeCall();
            UserProfilePersistence.Instance.SetUnlockedFullGame(true);
            if (p_showPopup){
                ModalManager.AddModal(TextLocalization.Localize("game_unlocked_title"), TextLocalization.Localize("game_unlocked_text"), null, 1, null);
            }
        }
    }

    private void BillingProductsRequestFinishedEvent(List<BillingProduct> _regProductsList, string _error) {
        if (string.IsNullOrEmpty(_error)) {
            Debug.Log("[F2PManager] Retrieved billing products list. Found " + _regProductsList.Count + " products.");
        } else {
            Debug.LogError("[F2PManager] Error retrieving billing products request: " + _error);
        }
    }

    private void TransactionFinishedEvent(List<BillingTransaction> _finishedTransactions) {
        Debug.Log("[F2PManager] Transaction finished event. Checking " + _finishedTransactions.Count + " transactions...");
        foreach (BillingTransaction lTransaction in _finishedTransactions) {
            Debug.Log("[F2PManager]     Checking transaction: " + lTransaction);
            // Only PURCHASED and RESTORED unlock the game; failed, refunded and unknown states are
            // only logged, and a refund does not relock the game.
            switch (lTransaction.TransactionState) {
                case eBillingTransactionState.PURCHASED:
                    Debug.Log("[F2PManager]     PURCHASED! (Receipt: " + lTransaction.TransactionReceipt + ")");
                    UnlockGame(true);
                    break;
                case eBillingTransactionState.FAILED:
                    Debug.Log("[F2PManager]     FAILED " + lTransaction.Error + " (Receipt: " + lTransaction.TransactionReceipt + ")");
                    break;

                case eBillingTransactionState.RESTORED:
                    Debug.Log("[F2PManager]     RESTORED (Receipt: " + lTransaction.TransactionReceipt + ")");
                    UnlockGame(false);
                    break;
                case eBillingTransactionState.REFUNDED:
                    Debug.Log("[F2PManager]     REFUNDED (Receipt: " + lTransaction.TransactionReceipt + ")");
                    break;
                default:
                    Debug.Log("[F2PManager]     INVALID STATE (Receipt: " + lTransaction.TransactionReceipt + ")");
                    break;
            }
        }
    }
}
