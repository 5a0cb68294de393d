/// <summary>
/// Seats of the table; the values are the indexes of GameSetup.PARTY_NAMES (BROWNEI is "Amberica").
/// </summary>
public enum Party {
    BLUEGARIA = 0,
    VIOLETNAM = 1,
    REDOSIA = 2,
    GREENLAND = 3,
    BROWNEI = 4,
    TURQUOISTAN = 5
}
