namespace AlriLor.Peripherals
{
    /// <summary>
    /// A peripheral that may carry a settings object, shown under ConfigDisplayName.
    /// </summary>
    public interface IConfigurable
    {
        bool IsConfigurable { get; }

        object ConfigClass { get; set; }

        string ConfigDisplayName { get; }
    }
}
