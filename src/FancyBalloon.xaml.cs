/*
 * The tray balloon shown when new ads arrive: a title and the message that MainWindow writes to
 * MyTextBlock.
 */
using System.Windows.Controls;

namespace AdsHelper
{
    public partial class FancyBalloon : UserControl
    {
        public FancyBalloon()
        {
            InitializeComponent();
        }

        public string BalloonText
        {
            get { return txtBalloonTitle.Text; }
            set { txtBalloonTitle.Text = value; }
        }
    }
}
