namespace ZenroLin.Mobile.Controls
{
    /// <summary>
    /// A form that shows one work item; controls on it name their captures after the item.
    /// </summary>
    public interface IWorkItemForm
    {
        WorkItem WorkItem { get; }
    }

    public class WorkItem
    {
        public string Name { get; set; }
    }
}
