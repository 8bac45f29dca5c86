namespace LansaLix
{
    /// <summary>
    /// Keys for arguments passed into localized messages; Text is 0 and the rest count up by one.
    /// Several come as a HasX key just before its X key, such as HasAmount and Amount, or
    /// HasDamageType and DamageType.
    /// </summary>
    public enum MsgLocArg
    {
        Text = 0,
        Msg, // Embedded MsgLocData
        Mins,
        PlayerName,
        OtherPlayerName,
        Level,
        TierName,
        PartyName,
        UnitName,
        OtherUnitName,
        HasAmount,
        Amount,
        Amount2,
        Amount3,
        HasDamageType,
        DamageType,
        HasAbility,
        AbilityName,
        OtherAbilityName,
        IsCritical,
        StatusEffectName,
        PickupName,
        TotemName,
        EquipmentName,
        MutatorName,
        AbilityUpgradeName,
        IsSuccess,
        IsTrue,
        DifficultyName,
        Score,
        Items,
    }
}
