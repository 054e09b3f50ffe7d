/*
 * Shows how sending a registration goes, in one of four states: sending, sent, failed to send, or
 * server error. Each state has its own Set_ method, and they all go through SetState. Retry and
 * Close only raise events, so the host does the resend and the closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// Last view of a free registration: shows how sending the registration to the server goes.
	/// </summary>
	internal class ucOrderComplete : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The user asks to send the registration again after a failed send.
		/// </summary>
		internal event EventHandler OnRetrySend;

		/// <summary>
		/// The user closes the Store with the account completed.
		/// </summary>
		internal event EventHandler OnClose;

		#region Controls
		internal PictureBox picLoader;
		internal Label lblMessage;
		/// <summary>
		/// Retry and Close share the same spot at (528, 360); every state shows at most one of
		/// them.
		/// </summary>
		internal Button btnRetry;
		internal Button btnClose;
		#endregion

		internal ucOrderComplete()
		{
			InitializeComponent();
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.picLoader = new PictureBox();
			this.lblMessage = new Label();
			this.btnRetry = new Button();
			this.btnClose = new Button();
			this.SuspendLayout();
			this.picLoader.Image = resx_Elements.ajax_loader;
			this.picLoader.Location = new Point(24, 40);
			this.picLoader.Size = new Size(32, 32);
			this.lblMessage.Location = new Point(70, 40);
			this.lblMessage.Size = new Size(540, 80);
			this.btnRetry.Location = new Point(528, 360);
			this.btnRetry.Size = new Size(100, 28);
			this.btnRetry.Text = "Retry";
			this.btnRetry.Click += new EventHandler(btnRetry_Click);
			this.btnClose.Location = new Point(528, 360);
			this.btnClose.Size = new Size(100, 28);
			this.btnClose.Text = "Close";
			this.btnClose.Click += new EventHandler(btnClose_Click);
			this.Controls.AddRange(new Control[] { picLoader, lblMessage, btnRetry, btnClose });
			this.Size = new Size(652, 412);
			this.ResumeLayout(false);
		}

		#endregion

		#region States

		internal void Set_SendingToServer(CompleteDetails details)
		{
			// UserEnterDetails must not be null, since its Email goes into the message. This is
			// the only state that shows the loader, so a hidden loader means an answer has come.
			SetState("Sending the registration for " + details.UserEnterDetails.Email + " to the server...", true, false, false);
		}

		internal void Set_SentWithSuccess()
		{
			SetState("Your account is ready. Thank you for registering.", false, true, false);
		}

		internal void Set_FailedToSend()
		{
			SetState("The server could not be reached. Please check your connection and try again.", false, false, true);
		}

		internal void Set_ServerInternalError()
		{
			// Neither Retry nor Close is shown, so this view offers no button to go on from.
			SetState("The server could not complete your registration. Please contact the Support Department.", false, false, false);
		}

		private void SetState(string message, bool sending, bool canClose, bool canRetry)
		{
			lblMessage.Text = message;
			picLoader.Visible = sending;
			btnClose.Visible = canClose;
			btnRetry.Visible = canRetry;
		}

		#endregion

		#region Button events

		private void btnRetry_Click(object sender, EventArgs e)
		{
			if (OnRetrySend != null)
				OnRetrySend(this, EventArgs.Empty);
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (OnClose != null)
				OnClose(this, EventArgs.Empty);
		}

		#endregion
	}
}
