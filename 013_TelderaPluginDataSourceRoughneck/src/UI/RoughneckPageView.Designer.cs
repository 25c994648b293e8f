using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public partial class RoughneckPageView : UserControl
    {        
        #region Designer

        private GradientColoredPanel BackgroundPanel;

        private SearchTextBox equipmentSearchTextBox;
        private CustomTabControl RoughneckTabControl;

        private TabPage locationTabPage;
        private TabPage equipmentTabPage;
        private Label locationPageStartMessageLabel;
        private Label equipmentPageStartMessageLabel;
        private LoadingIndicator loadingIndicator;
        private Label errorLabel;

        private SearchTextBox locationSearchTextBox;
        private SummaryInfoPanel locationSummaryInfoPanel;
        private SummaryInfoPanel equipmentSummaryInfoPanel;
        private TabPage workOrderTabPage;
        private SearchTextBox workOrderSearchTextBox;
        private Label workOrderPageStartMessageLabel;
        private SummaryInfoPanel workOrderSummaryInfoPanel;
        private Panel BackgtoundSeparatorLine;
        private Label switchAccountLabel;
        private ToolTip toolTip;
        private Label locationTitleLabel;
        private Label equipmentTitleLabel;
        private Label workOrderTitleLabel;
        private Label locationTitleIcon;
        private Label equipmentTitleIcon;
        private Label workOrderTitleIcon;
        private PictureBox locationPictureBox;
        private PictureBox equipmentPictureBox;
        private PictureBox workOrderPictureBox;
      

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorLabel = new System.Windows.Forms.Label();
            this.BackgroundPanel = new Teldera.UI.Controls.GradientColoredPanel();
            this.switchAccountLabel = new System.Windows.Forms.Label();
            this.BackgtoundSeparatorLine = new System.Windows.Forms.Panel();
            this.RoughneckTabControl = new System.Windows.Forms.CustomTabControl();
            this.locationTabPage = new System.Windows.Forms.TabPage();
            this.locationTitleIcon = new System.Windows.Forms.Label();
            this.locationTitleLabel = new System.Windows.Forms.Label();
            this.locationSearchTextBox = new Teldera.UI.Controls.SearchTextBox();
            this.locationPageStartMessageLabel = new System.Windows.Forms.Label();
            this.equipmentTabPage = new System.Windows.Forms.TabPage();
            this.equipmentTitleIcon = new System.Windows.Forms.Label();
            this.equipmentTitleLabel = new System.Windows.Forms.Label();
            this.equipmentPageStartMessageLabel = new System.Windows.Forms.Label();
            this.equipmentSearchTextBox = new Teldera.UI.Controls.SearchTextBox();
            this.workOrderTabPage = new System.Windows.Forms.TabPage();
            this.workOrderTitleIcon = new System.Windows.Forms.Label();
            this.workOrderTitleLabel = new System.Windows.Forms.Label();
            this.workOrderPageStartMessageLabel = new System.Windows.Forms.Label();
            this.workOrderSearchTextBox = new Teldera.UI.Controls.SearchTextBox();
            this.loadingIndicator = new Teldera.UI.Controls.LoadingIndicator();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.locationPictureBox = new System.Windows.Forms.PictureBox();
            this.locationSummaryInfoPanel = new Teldera.Plugin.DataSource.Roughneck.UI.SummaryInfoPanel();
            this.equipmentSummaryInfoPanel = new Teldera.Plugin.DataSource.Roughneck.UI.SummaryInfoPanel();
            this.workOrderSummaryInfoPanel = new Teldera.Plugin.DataSource.Roughneck.UI.SummaryInfoPanel();
            this.equipmentPictureBox = new System.Windows.Forms.PictureBox();
            this.workOrderPictureBox = new System.Windows.Forms.PictureBox();
            this.BackgroundPanel.SuspendLayout();
            this.RoughneckTabControl.SuspendLayout();
            this.locationTabPage.SuspendLayout();
            this.equipmentTabPage.SuspendLayout();
            this.workOrderTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.locationPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.equipmentPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.workOrderPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // ErrorLabel
            // 
            this.errorLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.errorLabel.BackColor = System.Drawing.SystemColors.Window;
            this.errorLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.errorLabel.Location = new System.Drawing.Point(86, 158);
            this.errorLabel.Name = "ErrorLabel";
            this.errorLabel.Size = new System.Drawing.Size(68, 32);
            this.errorLabel.TabIndex = 2;
            this.errorLabel.Text = "Timeout";
            this.errorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.errorLabel.Visible = false;
            // 
            // BackgroundPanel
            // 
            this.BackgroundPanel.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundPanel.Controls.Add(this.switchAccountLabel);
            this.BackgroundPanel.Controls.Add(this.BackgtoundSeparatorLine);
            this.BackgroundPanel.Controls.Add(this.RoughneckTabControl);
            this.BackgroundPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BackgroundPanel.EndColor = System.Drawing.Color.Gray;
            this.BackgroundPanel.EndY = 29;
            this.BackgroundPanel.Location = new System.Drawing.Point(0, 0);
            this.BackgroundPanel.Name = "BackgroundPanel";
            this.BackgroundPanel.SeparatorColor = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.BackgroundPanel.Size = new System.Drawing.Size(250, 395);
            this.BackgroundPanel.StartColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
            this.BackgroundPanel.StartY = 0;
            this.BackgroundPanel.TabIndex = 0;
            // 
            // SwitchAccountLabel
            // 
            this.switchAccountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.switchAccountLabel.BackColor = System.Drawing.Color.Transparent;
            this.switchAccountLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.switchAccountLabel.Location = new System.Drawing.Point(225, 4);
            this.switchAccountLabel.Name = "SwitchAccountLabel";
            this.switchAccountLabel.Size = new System.Drawing.Size(25, 25);
            this.switchAccountLabel.TabIndex = 5;
            this.toolTip.SetToolTip(this.switchAccountLabel, "All users");
            // 
            // BackgtoundSeperatorLine
            // 
            this.BackgtoundSeparatorLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.BackgtoundSeparatorLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(60)))), ((int)(((byte)(60)))));
            this.BackgtoundSeparatorLine.Location = new System.Drawing.Point(0, 0);
            this.BackgtoundSeparatorLine.Name = "BackgtoundSeperatorLine";
            this.BackgtoundSeparatorLine.Size = new System.Drawing.Size(250, 1);
            this.BackgtoundSeparatorLine.TabIndex = 5;
            // 
            // RoughneckTabControl
            // 
            this.RoughneckTabControl.AllowDrop = true;
            this.RoughneckTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.RoughneckTabControl.Controls.Add(this.locationTabPage);
            this.RoughneckTabControl.Controls.Add(this.equipmentTabPage);
            this.RoughneckTabControl.Controls.Add(this.workOrderTabPage);
            this.RoughneckTabControl.DisplayStyle = System.Windows.Forms.TabStyle.VS2010;
            this.RoughneckTabControl.DisplayStyleProvider.BorderColor = System.Drawing.Color.Transparent;
            this.RoughneckTabControl.DisplayStyleProvider.BorderColorHot = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(167)))), ((int)(((byte)(183)))));
            this.RoughneckTabControl.DisplayStyleProvider.BorderColorSelected = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
            this.RoughneckTabControl.DisplayStyleProvider.CloserColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(99)))), ((int)(((byte)(61)))));
            this.RoughneckTabControl.DisplayStyleProvider.FocusTrack = false;
            this.RoughneckTabControl.DisplayStyleProvider.HotTrack = true;
            this.RoughneckTabControl.DisplayStyleProvider.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.RoughneckTabControl.DisplayStyleProvider.Opacity = 1F;
            this.RoughneckTabControl.DisplayStyleProvider.Overlap = 0;
            this.RoughneckTabControl.DisplayStyleProvider.Padding = new System.Drawing.Point(6, 5);
            this.RoughneckTabControl.DisplayStyleProvider.Radius = 10;
            this.RoughneckTabControl.DisplayStyleProvider.ShowTabCloser = false;
            this.RoughneckTabControl.DisplayStyleProvider.TextColor = System.Drawing.Color.White;
            this.RoughneckTabControl.DisplayStyleProvider.TextColorDisabled = System.Drawing.Color.WhiteSmoke;
            this.RoughneckTabControl.DisplayStyleProvider.TextColorSelected = System.Drawing.SystemColors.ControlText;
            this.RoughneckTabControl.HotTrack = true;
            this.RoughneckTabControl.Location = new System.Drawing.Point(0, 3);
            this.RoughneckTabControl.Name = "RoughneckTabControl";
            this.RoughneckTabControl.SelectedIndex = 0;
            this.RoughneckTabControl.Size = new System.Drawing.Size(250, 392);
            this.RoughneckTabControl.TabIndex = 1;
            // 
            // LocationTabPage
            // 
            this.locationTabPage.AutoScroll = true;
            this.locationTabPage.Controls.Add(this.locationPictureBox);
            this.locationTabPage.Controls.Add(this.locationTitleIcon);
            this.locationTabPage.Controls.Add(this.locationTitleLabel);
            this.locationTabPage.Controls.Add(this.locationSummaryInfoPanel);
            this.locationTabPage.Controls.Add(this.locationSearchTextBox);
            this.locationTabPage.Controls.Add(this.locationPageStartMessageLabel);
            this.locationTabPage.Location = new System.Drawing.Point(4, 27);
            this.locationTabPage.Name = "LocationTabPage";
            this.locationTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.locationTabPage.Size = new System.Drawing.Size(242, 361);
            this.locationTabPage.TabIndex = 0;
            this.locationTabPage.Text = "Location";
            this.locationTabPage.UseVisualStyleBackColor = true;
            // 
            //  LocationTitleIcon
            // 
            this.locationTitleIcon.Location = new System.Drawing.Point(10, 32);
            this.locationTitleIcon.Margin = new System.Windows.Forms.Padding(0);
            this.locationTitleIcon.Name = "LocationTitleIcon";
            this.locationTitleIcon.Size = new System.Drawing.Size(20, 20);
            this.locationTitleIcon.TabIndex = 6;
            // 
            // LocationTitleLabel
            // 
            this.locationTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationTitleLabel.AutoEllipsis = true;
            this.locationTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.locationTitleLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.locationTitleLabel.Location = new System.Drawing.Point(27, 32);
            this.locationTitleLabel.Name = "LocationTitleLabel";
            this.locationTitleLabel.Size = new System.Drawing.Size(206, 20);
            this.locationTitleLabel.TabIndex = 5;
            this.locationTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // LocationSearchTextBox
            // 
            this.locationSearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationSearchTextBox.GhostText = "Search for Location";
            this.locationSearchTextBox.Location = new System.Drawing.Point(6, 6);
            this.locationSearchTextBox.Name = "LocationSearchTextBox";
            this.locationSearchTextBox.Size = new System.Drawing.Size(230, 22);
            this.locationSearchTextBox.TabIndex = 3;
            // 
            // LocationPageStartMessageLabel
            // 
            this.locationPageStartMessageLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.locationPageStartMessageLabel.Location = new System.Drawing.Point(69, 163);
            this.locationPageStartMessageLabel.Name = "LocationPageStartMessageLabel";
            this.locationPageStartMessageLabel.Size = new System.Drawing.Size(115, 32);
            this.locationPageStartMessageLabel.TabIndex = 2;
            this.locationPageStartMessageLabel.Text = "Search for Locations";
            this.locationPageStartMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // EquipmentTabPage
            // 
            this.equipmentTabPage.AutoScroll = true;
            this.equipmentTabPage.Controls.Add(this.equipmentPictureBox);
            this.equipmentTabPage.Controls.Add(this.equipmentTitleIcon);
            this.equipmentTabPage.Controls.Add(this.equipmentTitleLabel);
            this.equipmentTabPage.Controls.Add(this.equipmentPageStartMessageLabel);
            this.equipmentTabPage.Controls.Add(this.equipmentSearchTextBox);
            this.equipmentTabPage.Controls.Add(this.equipmentSummaryInfoPanel);
            this.equipmentTabPage.Location = new System.Drawing.Point(4, 27);
            this.equipmentTabPage.Name = "EquipmentTabPage";
            this.equipmentTabPage.Size = new System.Drawing.Size(242, 361);
            this.equipmentTabPage.TabIndex = 3;
            this.equipmentTabPage.Text = "Equipment";
            this.equipmentTabPage.UseVisualStyleBackColor = true;
            // 
            // EquipmentTitleIcon
            // 
            this.equipmentTitleIcon.Location = new System.Drawing.Point(10, 32);
            this.equipmentTitleIcon.Margin = new System.Windows.Forms.Padding(0);
            this.equipmentTitleIcon.Name = "EquipmentTitleIcon";
            this.equipmentTitleIcon.Size = new System.Drawing.Size(20, 20);
            this.equipmentTitleIcon.TabIndex = 0;
            // 
            // EquipmentTitleLabel
            // 
            this.equipmentTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.equipmentTitleLabel.AutoEllipsis = true;
            this.equipmentTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.equipmentTitleLabel.Location = new System.Drawing.Point(27, 32);
            this.equipmentTitleLabel.Name = "EquipmentTitleLabel";
            this.equipmentTitleLabel.Size = new System.Drawing.Size(206, 20);
            this.equipmentTitleLabel.TabIndex = 1;
            this.equipmentTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // EquipmentPageStartMessageLabel
            // 
            this.equipmentPageStartMessageLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.equipmentPageStartMessageLabel.Location = new System.Drawing.Point(69, 163);
            this.equipmentPageStartMessageLabel.Name = "EquipmentPageStartMessageLabel";
            this.equipmentPageStartMessageLabel.Size = new System.Drawing.Size(115, 32);
            this.equipmentPageStartMessageLabel.TabIndex = 2;
            this.equipmentPageStartMessageLabel.Text = "Search for Equipment";
            this.equipmentPageStartMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // EquipmentSearchTextBox
            // 
            this.equipmentSearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.equipmentSearchTextBox.GhostText = "Search for Equipment";
            this.equipmentSearchTextBox.Location = new System.Drawing.Point(6, 6);
            this.equipmentSearchTextBox.Name = "EquipmentSearchTextBox";
            this.equipmentSearchTextBox.Size = new System.Drawing.Size(230, 22);
            this.equipmentSearchTextBox.TabIndex = 0;
            // 
            // WorkOrderTabPage
            // 
            this.workOrderTabPage.AutoScroll = true;
            this.workOrderTabPage.Controls.Add(this.workOrderPictureBox);
            this.workOrderTabPage.Controls.Add(this.workOrderTitleIcon);
            this.workOrderTabPage.Controls.Add(this.workOrderTitleLabel);
            this.workOrderTabPage.Controls.Add(this.workOrderPageStartMessageLabel);
            this.workOrderTabPage.Controls.Add(this.workOrderSearchTextBox);
            this.workOrderTabPage.Controls.Add(this.workOrderSummaryInfoPanel);
            this.workOrderTabPage.Location = new System.Drawing.Point(4, 27);
            this.workOrderTabPage.Name = "WorkOrderTabPage";
            this.workOrderTabPage.Size = new System.Drawing.Size(242, 361);
            this.workOrderTabPage.TabIndex = 4;
            this.workOrderTabPage.Text = "Work Order";
            this.workOrderTabPage.UseVisualStyleBackColor = true;
            // 
            // WorkOrderTitleIcon
            // 
            this.workOrderTitleIcon.Location = new System.Drawing.Point(10, 32);
            this.workOrderTitleIcon.Margin = new System.Windows.Forms.Padding(0);
            this.workOrderTitleIcon.Name = "WorkOrderTitleIcon";
            this.workOrderTitleIcon.Size = new System.Drawing.Size(20, 20);
            this.workOrderTitleIcon.TabIndex = 0;
            // 
            // WorkOrderTitleLabel
            // 
            this.workOrderTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.workOrderTitleLabel.AutoEllipsis = true;
            this.workOrderTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.workOrderTitleLabel.Location = new System.Drawing.Point(27, 32);
            this.workOrderTitleLabel.Name = "WorkOrderTitleLabel";
            this.workOrderTitleLabel.Size = new System.Drawing.Size(206, 20);
            this.workOrderTitleLabel.TabIndex = 1;
            this.workOrderTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // WorkOrderPageStartMessageLabel
            // 
            this.workOrderPageStartMessageLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.workOrderPageStartMessageLabel.Location = new System.Drawing.Point(69, 163);
            this.workOrderPageStartMessageLabel.Name = "WorkOrderPageStartMessageLabel";
            this.workOrderPageStartMessageLabel.Size = new System.Drawing.Size(115, 32);
            this.workOrderPageStartMessageLabel.TabIndex = 6;
            this.workOrderPageStartMessageLabel.Text = "Search for Work Orders";
            this.workOrderPageStartMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // WorkOrderSearchTextBox
            // 
            this.workOrderSearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.workOrderSearchTextBox.GhostText = "Search for Work Orders";
            this.workOrderSearchTextBox.Location = new System.Drawing.Point(6, 6);
            this.workOrderSearchTextBox.Name = "WorkOrderSearchTextBox";
            this.workOrderSearchTextBox.Size = new System.Drawing.Size(230, 22);
            this.workOrderSearchTextBox.TabIndex = 4;
            // 
            // LoadingIndicator
            // 
            this.loadingIndicator.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingIndicator.Location = new System.Drawing.Point(35, 155);
            this.loadingIndicator.Message = "Please wait...";
            this.loadingIndicator.Name = "LoadingIndicator";
            this.loadingIndicator.Size = new System.Drawing.Size(181, 77);
            this.loadingIndicator.TabIndex = 1;
            // 
            // LocationPictureBox
            // 
            this.locationPictureBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.locationPictureBox.Location = new System.Drawing.Point(44, 163);
            this.locationPictureBox.Name = "LocationPictureBox";
            this.locationPictureBox.Size = new System.Drawing.Size(32, 32);
            this.locationPictureBox.TabIndex = 7;
            this.locationPictureBox.TabStop = false;
            // 
            // LocationSummaryInfoPanel
            // 
            this.locationSummaryInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.locationSummaryInfoPanel.Location = new System.Drawing.Point(6, 57);
            this.locationSummaryInfoPanel.Name = "LocationSummaryInfoPanel";
            this.locationSummaryInfoPanel.Size = new System.Drawing.Size(230, 100);
            this.locationSummaryInfoPanel.TabIndex = 4;
            // 
            // EquipmentSummaryInfoPanel
            // 
            this.equipmentSummaryInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.equipmentSummaryInfoPanel.Location = new System.Drawing.Point(6, 57);
            this.equipmentSummaryInfoPanel.Name = "EquipmentSummaryInfoPanel";
            this.equipmentSummaryInfoPanel.Size = new System.Drawing.Size(230, 100);
            this.equipmentSummaryInfoPanel.TabIndex = 3;
            // 
            // WorkOrderSummaryInfoPanel
            // 
            this.workOrderSummaryInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.workOrderSummaryInfoPanel.Location = new System.Drawing.Point(6, 57);
            this.workOrderSummaryInfoPanel.Name = "WorkOrderSummaryInfoPanel";
            this.workOrderSummaryInfoPanel.Size = new System.Drawing.Size(230, 100);
            this.workOrderSummaryInfoPanel.TabIndex = 5;
            // 
            // EquipmentPictureBox
            // 
            this.equipmentPictureBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.equipmentPictureBox.Location = new System.Drawing.Point(44, 163);
            this.equipmentPictureBox.Name = "EquipmentPictureBox";
            this.equipmentPictureBox.Size = new System.Drawing.Size(32, 32);
            this.equipmentPictureBox.TabIndex = 4;
            this.equipmentPictureBox.TabStop = false;
            // 
            // WorkOrderPictureBox
            // 
            this.workOrderPictureBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.workOrderPictureBox.Location = new System.Drawing.Point(44, 163);
            this.workOrderPictureBox.Name = "WorkOrderPictureBox";
            this.workOrderPictureBox.Size = new System.Drawing.Size(32, 32);
            this.workOrderPictureBox.TabIndex = 7;
            this.workOrderPictureBox.TabStop = false;
            // 
            // RoughneckPageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BackgroundPanel);
            this.Controls.Add(this.loadingIndicator);
            this.Controls.Add(this.errorLabel);
            this.Name = "RoughneckPageView";
            this.Size = new System.Drawing.Size(250, 395);
            this.BackgroundPanel.ResumeLayout(false);
            this.RoughneckTabControl.ResumeLayout(false);
            this.locationTabPage.ResumeLayout(false);
            this.equipmentTabPage.ResumeLayout(false);
            this.workOrderTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.locationPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.equipmentPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.workOrderPictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Public Properties

        /// <summary>
        /// TabControl object.
        /// </summary>
        public System.Windows.Forms.CustomTabControl TabControl
        {
            get
            {
                return this.RoughneckTabControl;
            }
        }

        public TabPage LocationTabPage
        {
            get
            {
                return this.locationTabPage;
            }
        }

        public TabPage EquipmentTabPage
        {
            get
            {
                return this.equipmentTabPage;
            }
        }

        public TabPage WorkOrderTabPage
        {
            get
            {
                return this.workOrderTabPage;
            }
        }

        /// <summary>
        /// EquipmentTextBox object.
        /// </summary>
        public SearchTextBox EquipmentSearchTextBox
        {
            get
            {
                return equipmentSearchTextBox;
            }
        }



        /// <summary>
        /// LocationSearchTextBox object.
        /// </summary>
        public SearchTextBox LocationSearchTextBox
        {
            get
            {
                return locationSearchTextBox;
            }
        }

        public SearchTextBox WorkOrderSearchTextBox
        {
            get
            {
                return workOrderSearchTextBox;
            }
        }

        /// <summary>
        /// Location name label object
        /// </summary>
        public Label LocationTitleLabel
        {
            get { return this.locationTitleLabel; }
        }

        /// <summary>
        /// Equipment name label object
        /// </summary>
        public Label EquipmentTitleLabel
        {
            get { return this.equipmentTitleLabel; }
        }

        /// <summary>
        /// Work order name label object
        /// </summary>
        public Label WorkOrderTitleLabel
        {
            get { return this.workOrderTitleLabel; }
        }

        /// <summary>
        /// Location name icon object
        /// </summary>
        public Label LocationTitleIcon
        {
            get { return this.locationTitleIcon; }
        }

        /// <summary>
        /// Equipment name icon object
        /// </summary>
        public Label EquipmentTitleIcon
        {
            get { return this.equipmentTitleIcon; }
        }

        /// <summary>
        /// Work order name icon object
        /// </summary>
        public Label WorkOrderTitleIcon
        {
            get { return this.workOrderTitleIcon; }
        }

        public Label LocationPageStartMessageLabel
        {
            get
            {
                return this.locationPageStartMessageLabel;
            }
        }

        public Label EquipmentPageStartMessageLabel
        {
            get
            {
                return this.equipmentPageStartMessageLabel;
            }
        }

        public Label WorkOrderPageStartMessageLabel
        {
            get
            {
                return workOrderPageStartMessageLabel;
            }
        }

        ///<summary>
        /// Location picture box object
        ///</summary>
        public PictureBox LocationPictureBox
        {
            get { return this.locationPictureBox; }
        }
        ///<summary>
        /// Equipment picture box object
        ///</summary>
        public PictureBox EquipmentPictureBox
        {
            get { return this.equipmentPictureBox; }
        }
        ///<summary>
        /// Work order picture box object
        ///</summary>
        public PictureBox WorkOrderPictureBox
        {
            get { return this.workOrderPictureBox; }
        }

        /// <summary>
        /// ErrorLabel object.
        /// </summary>
        public Label ErrorLabel
        {
            get
            {
                return errorLabel;
            }
        }

        /// <summary>
        /// LoadingIndicator object.
        /// </summary>
        public LoadingIndicator LoadingIndicator
        {
            get
            {
                return loadingIndicator;
            }
        }

        /// <summary>
        /// BackPanel object.
        /// </summary>
        public Panel BackPanel
        {
            get
            {
                return BackgroundPanel;
            }
        }

        public SummaryInfoPanel LocationSummaryInfoPanel
        {
            get
            {
                return locationSummaryInfoPanel;
            }
        }

        public SummaryInfoPanel EquipmentSummaryInfoPanel
        {
            get
            {
                return equipmentSummaryInfoPanel;
            }
        }

        public SummaryInfoPanel WorkOrderSummaryInfoPanel
        {
            get
            {
                return workOrderSummaryInfoPanel;
            }
        }

        /// <summary>
        /// Switch account label
        /// </summary>
        public Label SwitchAccountLabel
        {
            get { return this.switchAccountLabel; }
        }
        #endregion
    }
}
