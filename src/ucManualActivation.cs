/*
 * Collects an e-mail, password and licence key and hands them through OnValidateAccount to whoever
 * handles that event. The LinkAccountState that comes back picks the text shown in lblMessage.
 * Init fills the e-mail box from an earlier view. Back and Close only raise events, so the host
 * decides which view comes next and whether the Store closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// Activates an account with a licence key the user already has.
	/// </summary>
	internal class ucManualActivation : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Asks the Store to link the account to the licence key; NotKnown when the server gave no answer.
		/// </summary>
		internal delegate uCommunication.LinkAccountState ValidateAccountDelegate(CustomerDetails details, string licensekey);

		/// <summary>
		/// btnActivate_Click calls this directly and uses its return value, so a handler has to be
		/// attached before Activate is clicked.
		/// </summary>
		internal event ValidateAccountDelegate OnValidateAccount;

		/// <summary>
		/// The user goes back to the Welcome view.
		/// </summary>
		internal event EventHandler OnCancel;

		/// <summary>
		/// The user leaves the Store.
		/// </summary>
		internal event EventHandler OnClose;

		#region Controls
		private Label lblEmail;
		private Label lblPassword;
		private Label lblLicenseKey;
		internal Label lblMessage;
		internal TextBox txtEmail;
		internal TextBox txtPassword;
		internal TextBox txtLicenseKey;
		internal Button btnActivate;
		internal Button btnBack;
		internal Button btnClose;
		#endregion

		internal ucManualActivation()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.lblEmail = new Label();
			this.lblPassword = new Label();
			this.lblLicenseKey = new Label();
			this.lblMessage = new Label();
			this.txtEmail = new TextBox();
			this.txtPassword = new TextBox();
			this.txtLicenseKey = new TextBox();
			this.btnActivate = new Button();
			this.btnBack = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			this.lblEmail.Location = new Point(24, 40);
			this.lblEmail.Text = "E-mail";
			this.txtEmail.Location = new Point(140, 40);
			this.txtEmail.Size = new Size(300, 20);
			this.lblPassword.Location = new Point(24, 80);
			this.lblPassword.Text = "Password";
			this.txtPassword.Location = new Point(140, 80);
			this.txtPassword.Size = new Size(300, 20);
			this.txtPassword.UseSystemPasswordChar = true;
			this.lblLicenseKey.Location = new Point(24, 120);
			this.lblLicenseKey.Text = "Licence key";
			this.txtLicenseKey.Location = new Point(140, 120);
			this.txtLicenseKey.Size = new Size(300, 20);
			this.lblMessage.Location = new Point(140, 160);
			this.lblMessage.Size = new Size(480, 40);
			this.btnActivate.Location = new Point(140, 210);
			this.btnActivate.Size = new Size(100, 28);
			this.btnActivate.Text = "Activate";
			this.btnActivate.Click += new EventHandler(btnActivate_Click);
			this.btnBack.Location = new Point(420, 360);
			this.btnBack.Size = new Size(100, 28);
			this.btnBack.Text = "Back";
			this.btnBack.Click += new EventHandler(btnBack_Click);
			this.btnClose.Location = new Point(528, 360);
			this.btnClose.Size = new Size(100, 28);
			this.btnClose.Text = "Close";
			this.btnClose.Click += new EventHandler(btnClose_Click);
			this.Controls.AddRange(new Control[] { lblEmail, txtEmail, lblPassword, txtPassword, lblLicenseKey, txtLicenseKey, lblMessage, btnActivate, btnBack, btnClose });
			this.Size = new Size(652, 412);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Fills in the e-mail the user entered earlier.
		/// </summary>
		internal void Init(string email)
		{
			// Only the e-mail box is set; the password, key and message keep whatever they held.
			txtEmail.Text = email;
		}

		#region Button events

		private void btnActivate_Click(object sender, EventArgs e)
		{
			// Only the e-mail and the key are required. The password is sent as entered, even when
			// empty. An empty box returns here, before any server call.
			if (string.IsNullOrWhiteSpace(txtEmail.Text) || string.IsNullOrWhiteSpace(txtLicenseKey.Text))
			{
				lblMessage.Text = "Please enter your e-mail and licence key.";
				return;
			}

			switch (OnValidateAccount(new CustomerDetails { Email = txtEmail.Text, Password = txtPassword.Text }, txtLicenseKey.Text))
			{
				case uCommunication.LinkAccountState.Succeeded:
					lblMessage.Text = "Your account is activated.";
					break;
				case uCommunication.LinkAccountState.NotKnown:
					lblMessage.Text = "The server could not be reached. Please try again later.";
					break;
				// Any state other than Succeeded and NotKnown, such as Refused, is shown as a
				// refused key.
				default:
					lblMessage.Text = "The licence key was not accepted.";
					break;
			}
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			if (OnCancel != null)
				OnCancel(this, EventArgs.Empty);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (OnClose != null)
				OnClose(this, EventArgs.Empty);
		}

		#endregion
	}
}
