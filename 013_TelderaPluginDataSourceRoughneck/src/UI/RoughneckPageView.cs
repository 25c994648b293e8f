/*
 * Fills in what the designer layout leaves empty: images for the error label, title icons, picture
 * boxes and account switcher, plus the visibility or text of the search-box clear icons and
 * summary mail links. It must follow InitializeComponent, which creates every control touched
 * here.
 */
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public partial class RoughneckPageView : UserControl
    {
        public RoughneckPageView()
        {
            InitializeComponent();

            errorLabel.Image = GeneralResources.Warning32;

            locationSearchTextBox.ClearSearchIconLabel.Visible = false;
            equipmentSearchTextBox.ClearSearchIconLabel.Visible = false;
            workOrderSearchTextBox.ClearSearchIconLabel.Visible = false;

            // Each icon resource is drawn at 16×16 for the title labels and again at 32×32 for the
            // picture boxes below.
            locationTitleIcon.Image = new Icon(Properties.Resources.LocationIcon, 16, 16).ToBitmap();
            equipmentTitleIcon.Image = new Icon(Properties.Resources.EquipmentIcon, 16, 16).ToBitmap();
            workOrderTitleIcon.Image = new Icon(Properties.Resources.WorkOrderIcon, 16, 16).ToBitmap();
            switchAccountLabel.Image = Properties.Resources.SwitchAccount;

            locationPictureBox.Image = new Icon(Properties.Resources.LocationIcon, 32, 32).ToBitmap();
            equipmentPictureBox.Image = new Icon(Properties.Resources.EquipmentIcon, 32, 32).ToBitmap();
            workOrderPictureBox.Image = new Icon(Properties.Resources.WorkOrderIcon, 32, 32).ToBitmap();

            locationSummaryInfoPanel.MailLink.Visible = false;
            equipmentSummaryInfoPanel.MailLink.Visible = false;
            workOrderSummaryInfoPanel.MailLink.Text = "Email";
        }
    }
}
