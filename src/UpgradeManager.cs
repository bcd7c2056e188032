/*
 * Scene singleton that turns upgrade ids into combined effects. At Start it totals each upgrade's
 * numbers per UpgradeType into a list of floats and ORs their bit masks. The upgrades come either
 * from the player's items or from the inspector's debug selection. It also picks which unowned
 * upgrades to offer: from a first list before the player owns any, and from the full order
 * afterwards.
 */
using System;
using System.Collections.Generic;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.upgrade;
using UnityEngine;

public class UpgradeManager : MonoBehaviour 
{
    [SerializeField]
    private bool m_activateDebugUpgrades;

    [SerializeField]
    private BoolableStrings m_debugUpgrades;

    [SerializeField, Space(10)]
    private List<string> m_firstUpgrades;

    [SerializeField]
    private List<string> m_upgradeOrder;

    [SerializeField]
    private List<float> m_upgradeValues;
    
    private int m_activeUpgradesMask;
    private List<string> m_activeUpgrades;

    public List<string> ActiveUpgrades { get { return m_activeUpgrades; } }
    public int ActiveUpgradesMask { get { return m_activeUpgradesMask; } }

    public static UpgradeManager Instance;
   
    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // Clears the static only while it still points here, so a newer instance set in its own
        // Awake is not wiped.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        // ActiveUpgrades stays null until this has run.
        InitializeList();
    }

    private void InitializeList()
    {
        m_activeUpgrades = new List<string>();
        // Replaces the inspector list with one zero per UpgradeType value. Sums are indexed by
        // (int)Type, so the enum values must run from 0 to len - 1.
        m_upgradeValues = new List<float>();

        int len = System.Enum.GetValues(typeof(UpgradeType)).Length;

        for (int i = 0; i < len; i++)
        {
            m_upgradeValues.Add(0.0f);
        }

        if (m_activateDebugUpgrades)
        {
            PopulateWithDebug();
        }
        else
        {
            PopulateWithPlayerItem();
        }
    }

    private void PopulateWithPlayerItem()
    {
        List<PlayerUpgrade> playerUpgrades = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>();

        for (int i = 0; i < playerUpgrades.Count; i++)
        {
            Upgrade upgrade = GameItemContainer.Instance.GetGameItem<Upgrade>(playerUpgrades[i].BaseGameItemId);
            m_activeUpgrades.Add(upgrade.ItemId);
            // Mask bits accumulate with OR, so two upgrades sharing a bit set it once.
            m_activeUpgradesMask |= upgrade.BitMaskValue;

            List<Upgrade.UpgradeValues> numbers = upgrade.UpgradeNumbers;

            for(int j = 0; j < numbers.Count; j++)
            {
                // Values for one type add up: two upgrades giving 0.1 each to the same type leave
                // 0.2 at that type's index.
                m_upgradeValues[(int)numbers[j].Type] += numbers[j].Value;
            }
        }
    }

    private void PopulateWithDebug()
    {
        for (int i = 0; i < m_debugUpgrades.Count; i++)
        {
            if (m_debugUpgrades.IsSelected(i))
            {
                Upgrade upgrade = GameItemContainer.Instance.GetGameItem<Upgrade>(m_debugUpgrades[i]);
                m_activeUpgrades.Add(upgrade.ItemId);
                m_activeUpgradesMask |= upgrade.BitMaskValue;

                List<Upgrade.UpgradeValues> numbers = upgrade.UpgradeNumbers;

                for (int j = 0; j < numbers.Count; j++)
                {
                    m_upgradeValues[(int)numbers[j].Type] += numbers[j].Value;
                }
            }
        }
    }

    public List<float> GetUpgradeValues()
    {
        return m_upgradeValues;
    }

    public List<string> GetUpgradeOrder()
    {
        return m_upgradeOrder;
    }

    internal List<Upgrade> GetAvailableUpgrades()
    {
        List<PlayerUpgrade> playerUpgrades = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>();

        if (playerUpgrades.Count <= 0)
        {
            return GetUpgrades(m_firstUpgrades);
        }
        else
        {
            return GetUpgrades(m_upgradeOrder);
        }
    }

    /// <summary>
    /// Offers at most three upgrades. It walks the ids in order, skips owned ones before checking
    /// the cap, and stops at the fourth unowned one; with a, b, c, d, e and b owned it returns a,
    /// c, d.
    /// </summary>
    private List<Upgrade> GetUpgrades(List<string> p_upgradeIds)
    {
        List<Upgrade> availableUpgrades = new List<Upgrade>();
        int numberOfFetched = 0;
        int roundUpgrades = 3;

        for (int i = 0; i < p_upgradeIds.Count; i++)
        {
            if (PlayerItemContainer.Instance.HasPlayerItem(p_upgradeIds[i]))
            {
                continue;
            }

            if (numberOfFetched >= roundUpgrades)
            {
                break;
            }

            numberOfFetched++;

            availableUpgrades.Add(GameItemContainer.Instance.GetGameItem<Upgrade>(p_upgradeIds[i]));
        }

        return availableUpgrades;
    }

    public void UpdateDebugList()
    {
        // The debug list is rebuilt from the upgrade order only when the counts differ; a list of
        // equal length keeps its entries.
        if (m_debugUpgrades.Count != m_upgradeOrder.Count)
        {
            m_debugUpgrades.Clear();
            m_debugUpgrades.AddRange(m_upgradeOrder);
        }
    }
}
