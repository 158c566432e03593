namespace telvelio.shared
{
    /// <summary>
    /// Values are international dialling codes, except Canada, which shares 1 with the United
    /// States and is 2 here; Unknown is 0.
    /// </summary>
    enum CountryCodes
    {
        Unknown = 0,
        UnitedStates = 1,
        Canada = 2,
        Australia = 61,
        UnitedKingdom = 44,
        Switzerland = 41,
        Austria = 43,
        Germany = 49,
    }
}
