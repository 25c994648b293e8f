/*
 * Shows wells as a tree under one root node, with a jump-to-well search box above it and a loading
 * indicator, error label and configure link over it. The constructor builds the designer controls,
 * then adds two icons to the tree's image list under the resource keys that UpdateWellTreeView
 * later puts on its nodes. The getters expose the child controls so outside code can show, hide
 * and handle them. UpdateWellTreeView rebuilds the whole tree from a WellRepository and tries to
 * keep the previously selected well selected.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class WellViewPageView : UserControl
	{
		private static readonly ILog LOGGER = LogManager.GetLogger(typeof (WellViewPageView));

		/// <summary>
		/// Used both as the image list size and as the size requested when each icon is turned into
		/// a bitmap, so the two always match.
		/// </summary>
		private static readonly Size TREE_VIEW_ICON_SIZE = new Size(16, 16);

		/// <summary>
		/// Filled with the well count, so three wells give "Wells (3)".
		/// </summary>
		public const string ROOT_NODE_TEXT_FORMAT = "Wells ({0})";

		#region Controls

		private IContainer components;

		private EnhancedTreeView wellTreeView;

		private LinkLabel configureLinkLabel;
		private SearchTextBox jumpToWellTextBox;
		private Label errorLabel;
		private LoadingIndicator loadingIndicator;
		private HighlightablePanel wellTreeViewContainer;

		#endregion

		public WellViewPageView()
		{
			InitializeComponent();

			errorLabel.Image = GeneralResources.Warning32;

			wellTreeView.ImageList = new ImageList
		    {
		        ImageSize = TREE_VIEW_ICON_SIZE,
		        ColorDepth = ColorDepth.Depth32Bit
		    };
			// The key given here must equal the ImageKey set on nodes in UpdateWellTreeView, or
			// those nodes show no icon.
			wellTreeView.ImageList.Images.Add(Resources.WellIcon, new Icon(Resources.WellViewText16, TREE_VIEW_ICON_SIZE).ToBitmap());
			wellTreeView.ImageList.Images.Add(Resources.TreeNodeIcon, new Icon(Resources.Flow16, TREE_VIEW_ICON_SIZE).ToBitmap());

			jumpToWellTextBox.ClearSearchIconLabel.Visible = false;
			jumpToWellTextBox.GhostIconTextBox.IconImage = Resources.SearchWell16.ToBitmap();
		}

		#region Getters

		public SearchTextBox JumpToWellTextBox
		{
			get { return jumpToWellTextBox; }
		}

		public LoadingIndicator LoadingIndicator
		{
			get { return loadingIndicator; }
		}

		public Label ErrorLabel
		{
			get { return errorLabel; }
		}

		public LinkLabel ConfigureLinkLabel
		{
			get { return configureLinkLabel; }
		}

		public EnhancedTreeView WellTreeView
		{
			get { return wellTreeView; }
		}

		public HighlightablePanel WellTreeViewContainer
		{
			get { return wellTreeViewContainer; }
		}

		#endregion

		#region Methods

		public void UpdateWellTreeView(WellRepository wellRepository)
		{
			// The selected ID is read before the nodes are cleared, because clearing loses the
			// selection. The root node has no Tag, so a selected root gives null.
			var selectedWellId = (wellTreeView.SelectedNode == null || wellTreeView.SelectedNode.Tag == null ? null : ((Well)wellTreeView.SelectedNode.Tag).ID);
			var wells = wellRepository.GetAllWells();

			// Stops repainting while the tree is rebuilt; EndUpdate below must follow it.
			wellTreeView.BeginUpdate();

			wellTreeView.Nodes.Clear();

			var rootNode = new TreeNode
			{
				ImageKey = Resources.WellIcon,
				Text = string.Format(ROOT_NODE_TEXT_FORMAT, wells.Count),
				SelectedImageKey = Resources.WellIcon
			};
			var wellNodes = new TreeNode[wells.Count];
			TreeNode selectedWellNode = null;

			for (var i = 0; i < wells.Count; i++)
			{
				// Each node shows the well's tag name from the repository, shows the well name as
				// its tooltip and keeps the Well in Tag for the next refresh.
				wellNodes[i] = new TreeNode
					{
						ImageKey = Resources.TreeNodeIcon,
						SelectedImageKey = Resources.TreeNodeIcon,
						Tag = wells[i],
						Text = wellRepository.GetTagNameByWellID(wells[i].ID),
						ToolTipText = wells[i].Name
					};

				// Nodes are new on every call, so the old selection is found again by ID, not by
				// node.
				if (wells[i].ID == selectedWellId)
				{
					selectedWellNode = wellNodes[i];
				}
			}

			rootNode.Nodes.AddRange(wellNodes);

			wellTreeView.Nodes.Add(rootNode);

			wellTreeView.EndUpdate();

			wellTreeView.ExpandAll();

			// If the selected well is gone, selectedWellNode is still null here and no node ends
			// up selected. The root is chosen only when nothing or the root was selected before.
			if (selectedWellId != null)
			{
				wellTreeView.SelectedNode = selectedWellNode;
			}
			else
			{
				wellTreeView.SelectedNode = rootNode;
			}
		}

		#endregion

		#region Event Handlers

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The tree sits in a panel at y 25, under the search box. Controls added earlier are
		/// higher in the z-order, so the hidden loading indicator, error label and link draw over
		/// the tree panel once shown.
		/// </summary>
		private void InitializeComponent()
		{
			this.wellTreeView = new EnhancedTreeView();
			this.configureLinkLabel = new LinkLabel();
			this.jumpToWellTextBox = new SearchTextBox();
			this.errorLabel = new Label();
			this.loadingIndicator = new LoadingIndicator();
			this.wellTreeViewContainer = new HighlightablePanel();
			this.wellTreeViewContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// wellTreeView
			// 
			this.wellTreeView.AllowDrop = true;
			this.wellTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.wellTreeView.BorderStyle = BorderStyle.None;
			this.wellTreeView.HideSelection = false;
			this.wellTreeView.Location = new Point(3, 3);
			this.wellTreeView.Name = "wellTreeView";
			this.wellTreeView.ShowNodeToolTips = true;
			this.wellTreeView.Size = new Size(261, 274);
			this.wellTreeView.TabIndex = 1;
			// 
			// configureLinkLabel
			// 
			this.configureLinkLabel.Anchor = AnchorStyles.None;
			this.configureLinkLabel.AutoSize = true;
			this.configureLinkLabel.BackColor = SystemColors.Window;
			this.configureLinkLabel.Location = new Point(88, 148);
			this.configureLinkLabel.Name = "configureLinkLabel";
			this.configureLinkLabel.Size = new Size(99, 13);
			this.configureLinkLabel.TabIndex = 3;
			this.configureLinkLabel.TabStop = true;
			this.configureLinkLabel.Text = "Configure...";
			this.configureLinkLabel.Visible = false;
			// 
			// jumpToWellTextBox
			// 
			this.jumpToWellTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.jumpToWellTextBox.GhostText = "Jump to well";
			this.jumpToWellTextBox.Location = new Point(3, 3);
			this.jumpToWellTextBox.Name = "jumpToWellTextBox";
			this.jumpToWellTextBox.Size = new Size(261, 22);
			this.jumpToWellTextBox.TabIndex = 4;
			// 
			// errorLabel
			// 
			this.errorLabel.Anchor = AnchorStyles.None;
			this.errorLabel.BackColor = SystemColors.Window;
			this.errorLabel.ImageAlign = ContentAlignment.MiddleLeft;
			this.errorLabel.Location = new Point(97, 148);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new Size(68, 32);
			this.errorLabel.TabIndex = 5;
			this.errorLabel.Text = "Error";
			this.errorLabel.TextAlign = ContentAlignment.MiddleRight;
			this.errorLabel.Visible = false;
			// 
			// loadingIndicator
			// 
			this.loadingIndicator.Anchor = AnchorStyles.Top;
			this.loadingIndicator.Location = new Point(24, 124);
			this.loadingIndicator.Message = "Loading...";
			this.loadingIndicator.Name = "loadingIndicator";
			this.loadingIndicator.Size = new Size(220, 72);
			this.loadingIndicator.TabIndex = 6;
			this.loadingIndicator.Visible = false;
			// 
			// wellTreeViewContainer
			// 
			this.wellTreeViewContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.wellTreeViewContainer.Controls.Add(this.wellTreeView);
			this.wellTreeViewContainer.Location = new Point(0, 25);
			this.wellTreeViewContainer.Name = "wellTreeViewContainer";
			this.wellTreeViewContainer.Size = new Size(267, 280);
			this.wellTreeViewContainer.TabIndex = 7;
			this.wellTreeViewContainer.Text = "wellTreeViewContainer";
			// 
			// WellViewPageView
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.loadingIndicator);
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.jumpToWellTextBox);
			this.Controls.Add(this.configureLinkLabel);
			this.Controls.Add(this.wellTreeViewContainer);
			this.Name = "WellViewPageView";
			this.Size = new Size(267, 305);
			this.wellTreeViewContainer.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
