using System.Windows.Forms;

namespace ZenroLin.Mobile.Devices.Hw.Base
{
    /// <summary>
    /// The service's form: shows the caption a client sends with each action. Workers set
    /// Feedback from their own threads, so the text is handed to the form's thread.
    /// </summary>
    public class frmScan : Form
    {
        private Label lblFeedback;

        public frmScan()
        {
            lblFeedback = new Label { Parent = this, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
            Text = "Hardware";
        }

        public string Feedback
        {
            get { return lblFeedback.Text; }
            set
            {
                if (lblFeedback.InvokeRequired)
                    lblFeedback.BeginInvoke(new MethodInvoker(() => lblFeedback.Text = value));
                else
                    lblFeedback.Text = value;
            }
        }
    }
}
