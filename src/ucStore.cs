using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// Represents the entire Store with its View State Machine.
	/// </summary>
	internal class ucStore : System.Windows.Forms.UserControl
	{
		#region Internal Enums
		
		/// <summary>
		/// Views move Welcome, Details, then order completion or manual activation; each step
		/// replaces the whole child control set.
		/// </summary>
		private enum ControlMode {
			Welcome,
			Email,
			FSOrder,
			OrderCompleted
		}
		
		#endregion

		internal uCommunication.Signature Signature;

		/// <summary>
		/// Result of the 2nd Stage where the user is asked to enter Email.
		/// </summary>
		internal enum EmailValidationResult
		{
			FailedToAccessServer,
			EmailIsValid,
			EmailIsInvalid
		}
			
		/// <summary>
		/// Call back from the Store after it has closed
		/// </summary>
		internal event EventHandler OnClose_AfterRegister;

		/// <summary>
		/// Call back from the Store after it has closed and there was no accounts completion.
		/// </summary>
		internal event EventHandler OnClose_JustExit;

		#region Controls
		private System.ComponentModel.IContainer components = null;
		private ucWelcome view_Welcome;
		private ucDetails view_Details;
		private ucOrderComplete view_OrderComplete;
		private ucOpenInBrowser view_OpenInBrowser;
		private ucManualActivation view_ManualActivation;
		#endregion

		#region Fields

		private CompleteDetails moCompleteDetails;
		private uCommunication.Response_LinkAccount moResponse;
		private bool mbServerException;
		private BackgroundWorker moSendAccountWorker;

		#endregion

		internal ucStore()
		{
			//
			// Required for Windows.Forms Designer support
			//
			InitializeComponent();
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Initialize Component

		#region Component Designer generated code

		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// ucStore
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Name = "ucStore";
			this.Size = new System.Drawing.Size(652, 412);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Manage the View and User Controls

		/// <summary>
		/// Closes the Store without a completed registration.
		/// </summary>
		private void JustClose()
		{
			if (OnClose_JustExit != null)
				OnClose_JustExit(this, EventArgs.Empty);
		}

		#region Manual Activation Events

		private void view_ManualActivation_OnClose(object sender, EventArgs e)
		{
			JustClose();
		}

		private void view_Welcome_OnActivateAccount(object sender, EventArgs e)
		{
			ManualActivateAccount();
		}

		#endregion


		#region Open and Close

		/// <summary>
		/// Causes the Store to be opened from scratch.
		/// </summary>
		internal void Open()
		{
			this.SuspendLayout();
			// Each view swap clears Controls and builds a new view, so only one view is ever
			// hosted; the view it replaces is disposed.
			if (this.Controls.Count > 0)
				this.Controls[0].Dispose();
			this.Controls.Clear();
			view_Welcome = new ucWelcome();
			view_Welcome.Dock = DockStyle.Fill;
			view_Welcome.OnCancel += new EventHandler(view_Welcome_OnCancel);
			view_Welcome.OnContinue += new EventHandler(view_Welcome_OnContinue);
			view_Welcome.OnActivateAccount += new EventHandler(view_Welcome_OnActivateAccount);
			this.Controls.Add(view_Welcome);
			this.ResumeLayout();

			// A fresh CompleteDetails is made on every Open, including going back from Details or
			// Manual Activation, so details entered earlier are dropped.
			moCompleteDetails = new CompleteDetails();
		}

		internal void Close()
		{
		}

		#endregion

		#region Welcome Events

		private void view_Welcome_OnContinue(object sender, EventArgs e)
		{
			this.SuspendLayout();
			this.Controls[0].Dispose();
			this.Controls.Clear();
			view_Details = new ucDetails();
			view_Details.Dock = DockStyle.Fill;
			view_Details.OnCancel += new EventHandler(view_Details_OnCancel);
			view_Details.OnContinue += new EventHandler(view_Details_OnContinue);
			view_Details.OnValidateEmail += new ucDetails.ValidateEmailDelegate(view_Details_OnValidateEmail);
			this.Controls.Add(view_Details);
			// Init is called after the view is added to Controls, so it runs with the control
			// already parented.
			view_Details.Init();
			this.ResumeLayout();
		}

		private void view_Welcome_OnCancel(object sender, EventArgs e)
		{
			JustClose();
		}

		#endregion


		#region Details Handling events

		/// <summary>
		/// Called from Register Details View to go back to the Welcome view.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void view_Details_OnCancel(object sender, EventArgs e)
		{
			// Going back rebuilds the Welcome view and resets the collected details rather than
			// restoring the previous control.
			Open();
		}

		private void view_Details_OnContinue(object sender, EventArgs e)
		{
			// Only the free-activation branch advances the wizard; with the flag off, Continue
			// leaves the Details view in place.
			if (BasicConstant.PromoAction_FreeActivation)
			{
				// create a complete details object
				moCompleteDetails.UserEnterDetails = view_Details.CustomerDetails;

				// FREE Activation
				// blend both controls to create the FULL NEW REGISTRATION DETAILS along with the license key
				this.SuspendLayout();
				this.Controls.Clear();
				view_OrderComplete = new ucOrderComplete();
				view_OrderComplete.Dock = DockStyle.Fill;
				view_OrderComplete.OnRetrySend += new EventHandler(view_OrderComplete_OnRetrySend);
				view_OrderComplete.OnClose += new EventHandler(view_OrderComplete_OnClose);

				// we've just reserved the place to store the license details.
				moCompleteDetails.UserLicenseDetails =
					new LicensingDetails { License = string.Empty, CustomerEmail = moCompleteDetails.UserEnterDetails.Email };

				this.Controls.Add(view_OrderComplete);
				// The sending state is shown before the worker starts so the completion handler
				// can always replace it.
				view_OrderComplete.Set_SendingToServer(moCompleteDetails);
				this.ResumeLayout();

				// SEND DETAILS TO SERVER
				SendAccountInfo();
			}
			else
			{
				// ITS A TRIAL
			}
		}

		#endregion

		#region External Store events

		private void view_FSStore_OnCancel(object sender, EventArgs e)
		{
			this.SuspendLayout();
			this.Controls.Clear();
			// This re-adds the existing Details view, so it assumes view_Details was already
			// created by the Welcome Continue step.
			this.Controls.Add(view_Details);
			this.ResumeLayout();
		}

		private void view_OrderComplete_OnClose(object sender, EventArgs e)
		{
			if (OnClose_AfterRegister != null)
				OnClose_AfterRegister(this, EventArgs.Empty);
		}

		#endregion


		#region External Store

		private void view_FSStore_OnReceivedOrder(object sender, EventArgs e)
		{
		}

		#endregion


		#region Send Details to Email/Server

		/// <summary>
		/// Prepares a Request and Sends the Account Information to the Server.
		/// </summary>
		private void SendAccountInfo()
		{
			// A new worker is created per send, so a retry never calls RunWorkerAsync on a busy
			// worker; the previous worker is replaced, not cancelled.
			moSendAccountWorker = new BackgroundWorker();
			moSendAccountWorker.DoWork += new DoWorkEventHandler(moSendAccountWorker_DoWork);
			moSendAccountWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(moSendAccountWorker_RunWorkerCompleted);
			moSendAccountWorker.RunWorkerAsync();
		}

		private void moSendAccountWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// prepare the request (server knows this as an Envelope)
			uCommunication.Envelope oEnvelope = new uCommunication.Envelope();
			oEnvelope.Signature = Signature;
			if (BasicConstant.PromoAction_FreeActivation)
			{
				oEnvelope.Request = new uCommunication.Request_CreateAndLinkAccount_Free()
				{
					email = moCompleteDetails.UserEnterDetails.Email,
					password = moCompleteDetails.UserEnterDetails.Password,
					fullname = moCompleteDetails.UserEnterDetails.FullName,
				};
			}
			else
			{
				oEnvelope.Request = new uCommunication.Request_CreateAndLinkAccount()
				{
					email = moCompleteDetails.UserEnterDetails.Email,
					license = moCompleteDetails.UserLicenseDetails.License,
					password = moCompleteDetails.UserEnterDetails.Password,
				};
			}

			// pack and encrypt request
			uCommunication.uMessage oWireMessage = uCommunication.Pack.PackMessage(oEnvelope);

			// Server responds with a Response (hidden in the response >envelope< as a Response object)
			uCommunication.Envelope oResponseEnvelope = null;

			// Connect to SocketiX and endpoint
			uCommunication.Connector oConnector = new uCommunication.Connector();

			// ... and send message
			moResponse = null;
			// Both fields are reset before each send because a retry reuses them;
			// RunWorkerCompleted reads them on the UI thread after this worker ends, so they carry
			// the result instead of e.Result.
			mbServerException = false;
			try
			{
				// Store encrypted answer from Server
				string sStringFromServer = oConnector.Service.IncomingMessage(oWireMessage.Body, oWireMessage.Key);

				// ... and decrypt message and fetch response out of the Envelope
				oResponseEnvelope = uCommunication.Pack.DecryptMessage(sStringFromServer, oEnvelope.Signature.MachineGuid.ToString().Substring(0, 8));
				// The response is cast with "as", so a reply of any other type leaves moResponse
				// null with mbServerException false; RunWorkerCompleted shows it as a server error.
				moResponse = oResponseEnvelope.Response as uCommunication.Response_LinkAccount;
			}
			catch (Exception ex)
			{
				// Server might be down
				mbServerException = true;
				moResponse = null;

				// The exception hook is optional; errors are forwarded as text only when a handler
				// is attached.
				if (Store.Instance.OnStoreCatchException != null)
					Store.Instance.OnStoreCatchException(ex.ToString());
			}
		}

		private void view_OrderComplete_OnRetrySend(object sender, EventArgs e)
		{
			// The view is put back into its sending state before the new worker starts, so the
			// completion handler always moves it out of that state again.
			view_OrderComplete.Set_SendingToServer(moCompleteDetails);
			SendAccountInfo();
		}

		/// <summary>
		/// UI Update during WorkCompleted
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void moSendAccountWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// It failed to reach the server
			if (mbServerException)
			{
				// update the OrderComplete control for failures
				view_OrderComplete.Set_FailedToSend();
				// Returning here keeps the null moResponse left by the catch block from being
				// dereferenced below.
				return;
			}

			// Reached only when no exception was caught; any state other than Succeeded, including
			// NotKnown or a reply of another type, is shown as a server-side error rather than a
			// send failure, so the user is offered a retry only for transport failures.
			if (moResponse != null && moResponse.State == uCommunication.LinkAccountState.Succeeded)
			{
				// All the Good Here.
				view_OrderComplete.Set_SentWithSuccess();
			}
			else
			{
				// Server responded but with a noncorrect value
				view_OrderComplete.Set_ServerInternalError();
			}
		}


		#endregion


		#region #2 Email

		/// <summary>
		/// Validation is done here between the User's Email and the Details in the Server.
		/// </summary>
		/// <param name="emailToValidate"></param>
		/// <returns></returns>
		private EmailValidationResult view_Details_OnValidateEmail(string emailToValidate)
		{
			// FailedToAccessServer is the default, so any exception before the answer is read maps
			// to it.
			EmailValidationResult oToReturn = EmailValidationResult.FailedToAccessServer;
			
			// This check runs synchronously on the UI thread; the wait cursor is the only feedback
			// while the call blocks.
			this.Cursor = Cursors.WaitCursor;

			uCommunication.Envelope oEnvelope = new uCommunication.Envelope();
			oEnvelope.Signature = Signature;
			oEnvelope.Request = new uCommunication.Request_CheckEmailIsAvailable() { email = emailToValidate };

			uCommunication.uMessage oWireMessage = uCommunication.Pack.PackMessage(oEnvelope);
			uCommunication.Envelope oResponseEnvelope = null;
			uCommunication.Connector oConnector = new uCommunication.Connector();
			uCommunication.Response_EmailIsAvailable oResponseFromServer = null;

			try
			{
				string sServerResult = oConnector.Service.IncomingMessage(oWireMessage.Body, oWireMessage.Key);
				oResponseEnvelope = uCommunication.Pack.DecryptMessage(sServerResult, oEnvelope.Signature.MachineGuid.ToString().Substring(0, 8));
				oResponseFromServer = oResponseEnvelope.Response as uCommunication.Response_EmailIsAvailable;
				// If the reply is not a Response_EmailIsAvailable the cast yields null and this
				// line throws, which lands in the catch and returns FailedToAccessServer.
				oToReturn = oResponseFromServer.Available ? EmailValidationResult.EmailIsValid : EmailValidationResult.EmailIsInvalid;
			}
			catch (Exception ex)
			{
				if (Store.Instance.OnStoreCatchException != null)
					Store.Instance.OnStoreCatchException(ex.ToString());
				
				MessageBox.Show("Server was unable to process your request at the moment.\nPlease try again later or contact the Support Department on support@store-support.example if error repeats.",
					string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			// The cursor is reset after the catch rather than in a finally; an exception thrown by
			// the handler or the message box would leave the wait cursor set.
			this.Cursor = Cursors.Default;

			return oToReturn;
		}

		#endregion

		#region Open in Browser events

		private void view_FSStore_OnOpenInBrowser(string url)
		{
			// The browser is started before the view swap, so the in-app view changes even while
			// the external browser is opening.
			System.Diagnostics.Process.Start(url);
			this.SuspendLayout();
			this.Controls.Clear();
			view_OpenInBrowser = new ucOpenInBrowser();
			view_OpenInBrowser.Dock = DockStyle.Fill;
			view_OpenInBrowser.OnClose += new EventHandler(view_OpenInBrowser_OnClose);
			view_OpenInBrowser.OnActivateAccount += new EventHandler(view_OpenInBrowser_OnActivateAccount);
			this.Controls.Add(view_OpenInBrowser);
			this.ResumeLayout();
		}

		private void view_OpenInBrowser_OnClose(object sender, EventArgs e)
		{
			JustClose();
		}

		#endregion


		private void ManualActivateAccount()
		{
			view_ManualActivation = new ucManualActivation();
			view_ManualActivation.Dock = DockStyle.Fill;
			view_ManualActivation.OnClose += new EventHandler(view_ManualActivation_OnClose);
			view_ManualActivation.OnCancel += new EventHandler(view_ManualActivation_OnCancel);
			view_ManualActivation.OnValidateAccount += new ucManualActivation.ValidateAccountDelegate(view_ManualActivation_OnValidateAccount);
			// Manual activation can be reached from Welcome before any details were entered; the
			// e-mail is pre-filled only when the Details step already ran.
			if (moCompleteDetails != null && moCompleteDetails.UserEnterDetails != null)
				view_ManualActivation.Init(moCompleteDetails.UserEnterDetails.Email);
			this.SuspendLayout();
			this.Controls[0].Dispose();
			this.Controls.Clear();
			this.Controls.Add(view_ManualActivation);
			this.ResumeLayout();
		}

		private void view_ManualActivation_OnCancel(object sender, EventArgs e)
		{
			Open();
		}

		private void view_OpenInBrowser_OnActivateAccount(object sender, EventArgs e)
		{
			ManualActivateAccount();
		}

		/// <summary>
		/// Unlike the free-account path this call is synchronous and keeps its response in a local,
		/// so the background worker's moResponse field is never touched.
		/// </summary>
		private uCommunication.LinkAccountState view_ManualActivation_OnValidateAccount(CustomerDetails details, string licensekey)
		{
			this.Cursor = Cursors.WaitCursor;
			uCommunication.Envelope oEnvelope = new uCommunication.Envelope();
			oEnvelope.Signature = Signature;
			oEnvelope.Request = new uCommunication.Request_CreateAndLinkAccount()
			{
				email = details.Email,
				license = licensekey,
				password = details.Password,
			};

			uCommunication.uMessage oWireMessage = uCommunication.Pack.PackMessage(oEnvelope);

			// Server responds with a Response (hidden in the response >envelope< as a Response object)
			uCommunication.Envelope oResponseEnvelope = null;

			// Connect to SocketiX and endpoint
			uCommunication.Connector oConnector = new uCommunication.Connector();

			// ... and send message
			uCommunication.Response_LinkAccount oResponse = null;
			try
			{
				// Store encrypted answer from Server
				string sStringFromServer = oConnector.Service.IncomingMessage(oWireMessage.Body, oWireMessage.Key);

				// ... and decrypt message and fetch response out of the Envelope
				oResponseEnvelope = uCommunication.Pack.DecryptMessage(sStringFromServer, oEnvelope.Signature.MachineGuid.ToString().Substring(0, 8));
				oResponse = oResponseEnvelope.Response as uCommunication.Response_LinkAccount;
			}
			catch (Exception ex)
			{
				if (Store.Instance.OnStoreCatchException != null)
					Store.Instance.OnStoreCatchException(ex.ToString());

				oResponse = null;
			}

			this.Cursor = Cursors.Default;
			// NotKnown stands for every case without a usable reply: a transport failure, a
			// decrypt failure or a reply of another type.
			return oResponse != null ? oResponse.State : uCommunication.LinkAccountState.NotKnown;
		}

		#endregion
	}
}
