/*
 * Holds tuning values for a boosted XP balance: daily accrual, a cap, a starting amount, an
 * always-boosted switch and a fixed-point match percent. All of them are exposed read-only.
 */
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs;

public sealed class BoostedXpBalanceData : BaseData
{
    [SerializeField]
    private int accrualPerDay;
    [SerializeField]
    private int accrualMax;
    [SerializeField]
    private int initialAmount;
    [SerializeField]
    private bool enableAlwaysBoostedXpMode;
    [SerializeField]
    private Fix matchPercent = Fix.Zero;

    public Fix MatchPercent => matchPercent;
    public int AccrualPerDay => accrualPerDay;
    public int AccrualMax => accrualMax;
    public int InitialAmount => initialAmount;
    public bool EnableAlwaysBoostedXpMode => enableAlwaysBoostedXpMode;
}
