namespace ZenroLin.Mobile.Controls
{
    /// <summary>
    /// A control that holds input not yet saved.
    /// </summary>
    public interface IDirty
    {
        bool IsDirty { get; }
    }
}
