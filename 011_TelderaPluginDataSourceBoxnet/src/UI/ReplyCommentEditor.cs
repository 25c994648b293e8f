/*
 * A transparent panel, built in code rather than by the designer, that holds a multiline reply box
 * with placeholder text and a Reply button underneath it. It wires no events itself. Owners reach
 * both controls through the two properties, and CommentsView tags the button with its comment row
 * so a click can find the row.
 */
#region

using System.Windows.Forms;

using Teldera.Plugin.DataSource.Boxnet.UI.Properties;
using Teldera.UI.Controls;

#endregion

namespace Teldera.Plugin.DataSource.Boxnet.UI
{
	/// <summary>
	/// Reply Comment Editor.
	/// </summary>
	public sealed class ReplyCommentEditor : Panel
	{
		readonly GhostTextBox _replyCommentTextBox;
		readonly Button _buttonReply;

		public ReplyCommentEditor()
		{

			_replyCommentTextBox = new GhostTextBox
			{
				Font = new System.Drawing.Font("Segoe UI", 10.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134))),
				Location = new System.Drawing.Point(18, 5),
				Size = new System.Drawing.Size(300, 40),
				Multiline = true,
				Name = "textBoxComment",
				GhostText = Resources.new_comment,
				TabIndex = 1
			};

			// The button sits at Y 54, below the text box, which ends at 5 + 40 = 45. The panel's
			// height of 84 leaves room for both.
			_buttonReply = new Button
			{
				FlatStyle = FlatStyle.Popup,
				BackColor = System.Drawing.Color.CornflowerBlue,
				Cursor = Cursors.Hand,
				Font = new System.Drawing.Font("Segoe UI", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134))),
				ForeColor = System.Drawing.SystemColors.ControlLightLight,
				Location = new System.Drawing.Point(130, 54),
				Name = "buttonReplyComment",
				AutoSize = true,
				TabIndex = 0,
				Text = Resources.control_reply,
				UseVisualStyleBackColor = false
			};

			BackColor = System.Drawing.Color.Transparent;
			// The button is added first, so it is in front of the text box in z-order.
			Controls.Add(_buttonReply);
			Controls.Add(_replyCommentTextBox);
			Name = "replyCommentPanel";
			Size = new System.Drawing.Size(403, 84);
		}

		public Button ReplyCommentButton
		{
			get { return _buttonReply; }
		}

		public GhostTextBox ReplyCommentTextBox
		{
			get { return _replyCommentTextBox; }
		}
	}
}
