/*
 * Shows a text in the standard Windows Forms message box.
 */
namespace ZenroLin.Mobile.Core
{
    public static class MessageBox
    {
        public static void Show(string text)
        {
            System.Windows.Forms.MessageBox.Show(text);
        }
    }
}
