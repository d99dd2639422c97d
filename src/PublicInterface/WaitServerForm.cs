/*
 * Borderless status window with a marquee progress bar and a text label, shown modelessly and
 * updated in place through ShowText.
 */
using System.Windows.Forms;

namespace PublicInterface
{
    public partial class WaitServerForm : Form
    {        
        private int speed;

        public int Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
                // Also updates the bar's marquee; the constructor's 300 matches the bar's initial
                // setting.
                this.progressBar1.MarqueeAnimationSpeed = value;
            }
        }

        public WaitServerForm()
        {
            speed = 300;
            InitializeComponent();
        }

        public void ShowText(string text)
        {
            ShowText(null, text);
            return;
        }

        public void ShowText(IWin32Window handle, string text)
        {
            this.txtText.Text = text;
            // Shows only on the first call, so later calls just swap the text; Refresh repaints at
            // once instead of waiting for the message loop.
            if (!this.Visible)
            {
                this.Show(handle);
            }
            this.Refresh();
            return;
        }
    }
}
