namespace ZenroLin.Mobile.Core
{
    /// <summary>
    /// The signed-in user's data shared across the app; packets carry the user name for logging.
    /// </summary>
    public static class GlobalData
    {
        public static User CurrentUser { get; set; }
    }

    public class User
    {
        public string UserName { get; set; }
    }
}
