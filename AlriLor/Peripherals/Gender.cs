namespace AlriLor.Peripherals
{
    /// <summary>
    /// Gender of a decoded person; Unknown is the zero value.
    /// </summary>
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
