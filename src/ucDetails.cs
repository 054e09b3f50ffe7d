using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// Second view of the Store: the user's full name, e-mail and password.
	/// </summary>
	internal class ucDetails : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Asks the Store whether the e-mail can still be registered.
		/// </summary>
		internal delegate ucStore.EmailValidationResult ValidateEmailDelegate(string email);

		internal event ValidateEmailDelegate OnValidateEmail;

		/// <summary>
		/// The details are complete and the e-mail is free.
		/// </summary>
		internal event EventHandler OnContinue;

		/// <summary>
		/// The user goes back to the Welcome view.
		/// </summary>
		internal event EventHandler OnCancel;

		#region Controls
		private Label lblFullName;
		private Label lblEmail;
		private Label lblPassword;
		internal Label lblMessage;
		internal TextBox txtFullName;
		internal TextBox txtEmail;
		internal TextBox txtPassword;
		internal Button btnBack;
		internal Button btnContinue;
		#endregion

		internal ucDetails()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.lblFullName = new Label();
			this.lblEmail = new Label();
			this.lblPassword = new Label();
			this.lblMessage = new Label();
			this.txtFullName = new TextBox();
			this.txtEmail = new TextBox();
			this.txtPassword = new TextBox();
			this.btnBack = new Button();
			this.btnContinue = new Button();
			this.SuspendLayout();
			this.lblFullName.Location = new Point(24, 40);
			this.lblFullName.Text = "Full name";
			this.txtFullName.Location = new Point(140, 40);
			this.txtFullName.Size = new Size(300, 20);
			this.lblEmail.Location = new Point(24, 80);
			this.lblEmail.Text = "E-mail";
			this.txtEmail.Location = new Point(140, 80);
			this.txtEmail.Size = new Size(300, 20);
			this.lblPassword.Location = new Point(24, 120);
			this.lblPassword.Text = "Password";
			this.txtPassword.Location = new Point(140, 120);
			this.txtPassword.Size = new Size(300, 20);
			this.txtPassword.UseSystemPasswordChar = true;
			this.lblMessage.ForeColor = Color.Firebrick;
			this.lblMessage.Location = new Point(140, 160);
			this.lblMessage.Size = new Size(480, 40);
			this.btnBack.Location = new Point(420, 360);
			this.btnBack.Size = new Size(100, 28);
			this.btnBack.Text = "Back";
			this.btnBack.Click += new EventHandler(btnBack_Click);
			this.btnContinue.Location = new Point(528, 360);
			this.btnContinue.Size = new Size(100, 28);
			this.btnContinue.Text = "Continue";
			this.btnContinue.Click += new EventHandler(btnContinue_Click);
			this.Controls.AddRange(new Control[] { lblFullName, txtFullName, lblEmail, txtEmail, lblPassword, txtPassword, lblMessage, btnBack, btnContinue });
			this.Size = new Size(652, 412);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Clears the view for new details.
		/// </summary>
		internal void Init()
		{
			txtFullName.Text = txtEmail.Text = txtPassword.Text = lblMessage.Text = string.Empty;
			txtFullName.Focus();
		}

		/// <summary>
		/// The details as the user entered them.
		/// </summary>
		internal CustomerDetails CustomerDetails
		{
			get { return new CustomerDetails { FullName = txtFullName.Text, Email = txtEmail.Text, Password = txtPassword.Text }; }
		}

		#region Button events

		private void btnBack_Click(object sender, EventArgs e)
		{
			if (OnCancel != null)
				OnCancel(this, EventArgs.Empty);
		}

		private void btnContinue_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(txtFullName.Text) || string.IsNullOrWhiteSpace(txtEmail.Text) || string.IsNullOrWhiteSpace(txtPassword.Text))
			{
				lblMessage.Text = "Please enter your full name, e-mail and password.";
				return;
			}

			lblMessage.Text = string.Empty;
			// FailedToAccessServer keeps the view as it is: the Store has told the user already.
			switch (OnValidateEmail(txtEmail.Text))
			{
				case ucStore.EmailValidationResult.EmailIsValid:
					if (OnContinue != null)
						OnContinue(this, EventArgs.Empty);
					break;
				case ucStore.EmailValidationResult.EmailIsInvalid:
					lblMessage.Text = "This e-mail is already registered.";
					break;
			}
		}

		#endregion
	}
}
