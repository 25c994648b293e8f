using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The tips shown over an empty item list: a picture of a dragged document, a tip and a
    /// detailed tip telling the user to drag items in.
    /// </summary>
    public class DragInTips : UserControl
    {
        private readonly PictureBox dragDocumentPictureBox = new PictureBox();
        private readonly Label tipsLabel = new Label();
        private readonly Label detailTipsLabel = new Label();

        public DragInTips()
        {
            SuspendLayout();
            BackColor = Color.White;

            dragDocumentPictureBox.Dock = DockStyle.Top;
            dragDocumentPictureBox.Height = 72;
            dragDocumentPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;

            tipsLabel.Dock = DockStyle.Top;
            tipsLabel.Height = 24;
            tipsLabel.Font = new Font(Font, FontStyle.Bold);
            tipsLabel.TextAlign = ContentAlignment.MiddleCenter;

            detailTipsLabel.Dock = DockStyle.Fill;
            detailTipsLabel.TextAlign = ContentAlignment.TopCenter;

            // Docked controls are laid out from the last added to the first.
            Controls.Add(detailTipsLabel);
            Controls.Add(tipsLabel);
            Controls.Add(dragDocumentPictureBox);
            ResumeLayout(false);
        }

        public PictureBox DragDocumentPictureBox
        {
            get { return dragDocumentPictureBox; }
        }

        public Label TipsLabel
        {
            get { return tipsLabel; }
        }

        public Label DetailTipsLabel
        {
            get { return detailTipsLabel; }
        }
    }
}
