/*
 * The Store's opening view: a logo, the welcome text, and the buttons Continue, Cancel and
 * Activate account. Each click raises the matching event when a handler is attached. The view
 * holds no state, so the host decides every next view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// First view of the Store: the welcome, with the ways on from it.
	/// </summary>
	internal class ucWelcome : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The user goes on to enter the account details.
		/// </summary>
		internal event EventHandler OnContinue;

		/// <summary>
		/// The user leaves the Store.
		/// </summary>
		internal event EventHandler OnCancel;

		/// <summary>
		/// The user has a licence key to activate the account with.
		/// </summary>
		internal event EventHandler OnActivateAccount;

		#region Controls
		private PictureBox picLogo;
		private Label lblWelcome;
		internal Button btnContinue;
		internal Button btnCancel;
		internal Button btnActivateAccount;
		#endregion

		internal ucWelcome()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		/// <summary>
		/// All three buttons sit on the row at 360. The size of 652 by 412 matches each of the
		/// other views in this assembly.
		/// </summary>
		private void InitializeComponent()
		{
			this.picLogo = new PictureBox();
			this.lblWelcome = new Label();
			this.btnContinue = new Button();
			this.btnCancel = new Button();
			this.btnActivateAccount = new Button();
			this.SuspendLayout();
			this.picLogo.Image = resx_Elements.store_violet_logo;
			this.picLogo.Location = new Point(24, 24);
			this.picLogo.Size = new Size(64, 64);
			this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
			this.lblWelcome.Location = new Point(110, 24);
			this.lblWelcome.Size = new Size(500, 200);
			this.lblWelcome.Text = "Welcome to the Store.\n\nRegister your free account: all it takes is your name, "
				+ "your e-mail address and a password.\n\nAlready have a licence key? Activate your account with it.";
			this.btnActivateAccount.Location = new Point(24, 360);
			this.btnActivateAccount.Size = new Size(140, 28);
			this.btnActivateAccount.Text = "Activate account";
			this.btnActivateAccount.Click += new EventHandler(btnActivateAccount_Click);
			this.btnCancel.Location = new Point(420, 360);
			this.btnCancel.Size = new Size(100, 28);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(btnCancel_Click);
			this.btnContinue.Location = new Point(528, 360);
			this.btnContinue.Size = new Size(100, 28);
			this.btnContinue.Text = "Continue";
			this.btnContinue.Click += new EventHandler(btnContinue_Click);
			this.Controls.AddRange(new Control[] { picLogo, lblWelcome, btnActivateAccount, btnCancel, btnContinue });
			this.Size = new Size(652, 412);
			this.ResumeLayout(false);
		}

		#endregion

		#region Button events

		private void btnContinue_Click(object sender, EventArgs e)
		{
			if (OnContinue != null)
				OnContinue(this, EventArgs.Empty);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (OnCancel != null)
				OnCancel(this, EventArgs.Empty);
		}

		private void btnActivateAccount_Click(object sender, EventArgs e)
		{
			if (OnActivateAccount != null)
				OnActivateAccount(this, EventArgs.Empty);
		}

		#endregion
	}
}
