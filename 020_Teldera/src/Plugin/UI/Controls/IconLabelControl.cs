/*
 * Pairs a 16-pixel icon label with an auto-ellipsed text label, and raises this control's own
 * Click when either child is clicked, so callers subscribe only once.
 */
using System.Windows.Forms;

namespace Teldera.Plugin.UI.Controls {
    public partial class IconLabelControl : UserControl {
        public IconLabelControl() {
            InitializeComponent();

            iconLabel.Click += new System.EventHandler(this.IconLabelClickHandler);
            textLabel.Click += new System.EventHandler(this.IconLabelClickHandler);
        }

        public Label IconLabel { get { return iconLabel; } }
        public Label TextLabel { get { return textLabel; } }

        private void IconLabelClickHandler(object sender, System.EventArgs e) {
            this.OnClick(e);
        }
    }
}
