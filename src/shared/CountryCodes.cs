namespace telvelio.shared
{
    /// <summary>
    /// Values are international dialling codes; Unknown is 0.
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
