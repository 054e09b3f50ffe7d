/*
 * A fixed message view with two buttons, and it keeps no state. Each button raises its event,
 * OnActivateAccount or OnClose, only when a handler is attached, so the host chooses what follows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// Shown while the order goes on in the web browser.
	/// </summary>
	internal class ucOpenInBrowser : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The user has a licence key to activate the account with.
		/// </summary>
		internal event EventHandler OnActivateAccount;

		/// <summary>
		/// The user leaves the Store.
		/// </summary>
		internal event EventHandler OnClose;

		#region Controls
		private Label lblMessage;
		private Button btnActivateAccount;
		private Button btnClose;
		#endregion

		internal ucOpenInBrowser()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.lblMessage = new Label();
			this.btnActivateAccount = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			this.lblMessage.Location = new Point(24, 40);
			this.lblMessage.Size = new Size(600, 80);
			this.lblMessage.Text = "The Store has opened in your web browser.\n\nOnce you have your licence key, activate your account with it.";
			this.btnActivateAccount.Location = new Point(24, 360);
			this.btnActivateAccount.Size = new Size(140, 28);
			this.btnActivateAccount.Text = "Activate account";
			this.btnActivateAccount.Click += new EventHandler(btnActivateAccount_Click);
			this.btnClose.Location = new Point(528, 360);
			this.btnClose.Size = new Size(100, 28);
			this.btnClose.Text = "Close";
			this.btnClose.Click += new EventHandler(btnClose_Click);
			this.Controls.AddRange(new Control[] { lblMessage, btnActivateAccount, btnClose });
			this.Size = new Size(652, 412);
			this.ResumeLayout(false);
		}

		#endregion

		#region Button events

		private void btnActivateAccount_Click(object sender, EventArgs e)
		{
			if (OnActivateAccount != null)
				OnActivateAccount(this, EventArgs.Empty);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (OnClose != null)
				OnClose(this, EventArgs.Empty);
		}

		#endregion
	}
}
