namespace AlriLor.Peripherals
{
    /// <summary>
    /// A peripheral or decoder that a manager holds: it describes itself.
    /// </summary>
    public interface IPeripheral
    {
        string Information { get; }
    }
}
