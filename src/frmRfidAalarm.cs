/*
 * Builds a fixed-size, always-on-top dialog that shows a large bold title above a smaller message,
 * both centred in the window, with the text set by callers through Title and Message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ALCSTKIT
{
	/// <summary>
	/// IDカード要求・警告の表示フォーム（モードレス）
	/// </summary>
	public class frmRfidAalarm : Form
	{
		private Label lblTitle = new Label();
		private Label lblMessage = new Label();

		public string Title
		{
			get { return lblTitle.Text; }
			set { lblTitle.Text = value; }
		}

		public string Message
		{
			get { return lblMessage.Text; }
			set { lblMessage.Text = value; }
		}

		public frmRfidAalarm()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			// Without the control box the title bar has no close or minimise buttons, so the code
			// that shows the form must close it.
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ClientSize = new Size(560, 220);
			// Both labels inherit this white text colour because neither sets its own.
			this.ForeColor = Color.White;
			lblTitle.SetBounds(10, 10, 540, 50);
			lblTitle.Font = new Font(this.Font.FontFamily, 18F, FontStyle.Bold);
			lblTitle.TextAlign = ContentAlignment.MiddleCenter;
			// The 540-wide labels leave 10-pixel margins: the title spans 10 to 60 and the message
			// 70 to 210 of the 220-pixel height.
			lblMessage.SetBounds(10, 70, 540, 140);
			lblMessage.Font = new Font(this.Font.FontFamily, 13F);
			lblMessage.TextAlign = ContentAlignment.MiddleCenter;
			this.Controls.Add(lblTitle);
			this.Controls.Add(lblMessage);
		}
	}
}
