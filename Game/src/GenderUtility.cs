public static class GenderUtility
{
    /// <summary>MALE/Male and FEMALE/Female are one value each under two spellings.</summary>
    public enum GenderEnum
    {
        None = 0,
        MALE = 1,
        Male = MALE,
        FEMALE = 2,
        Female = FEMALE,
        Random = 3,
    }

    /// <summary>MALE or FEMALE, evenly.</summary>
    public static GenderEnum GetRandomGender()
    {
        return Utility.random.Next(2) == 0 ? GenderEnum.MALE : GenderEnum.FEMALE;
    }
}
