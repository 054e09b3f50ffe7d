/*
 * Drives the Store end to end. Each test starts a fresh AccountServer on a free loopback port,
 * points the connector at it through STORE_SERVICE_URL, and opens the Store with
 * Store.Instance.ShowStore. RunStore runs a script inside the modal loop, PumpUntil waits for
 * views to change, and the helpers move through views by clicking their buttons. Errors the Store
 * reports go into moErrors and message boxes are counted. Tests run one at a time, because the
 * environment variable and the Store singleton are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using StoreServer;
using uCommunication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmbeddedStore.Tests
{
	/// <summary>
	/// The Store's jobs, shown through Store.ShowStore as a host shows it and driven by its buttons,
	/// against the stand-in account server on a free loopback port.
	/// </summary>
	public class StoreTests : IDisposable
	{
		private readonly AccountServer moServer;
		private readonly List<string> moErrors = new List<string>();
		private int miMessageBoxes;

		public StoreTests()
		{
			// Binding to port 0 lets the system pick a free port. The listener is stopped at once,
			// so that the AccountServer can take the port.
			TcpListener oPort = new TcpListener(IPAddress.Loopback, 0);
			oPort.Start();
			string sUrl = "http://localhost:" + ((IPEndPoint)oPort.LocalEndpoint).Port + "/";
			oPort.Stop();
			// Connector.ServiceUrl reads this variable on every access, so both the Store's
			// messages and RegisterAtServer reach this test's server.
			Environment.SetEnvironmentVariable("STORE_SERVICE_URL", sUrl);
			moServer = new AccountServer(sUrl);
			moServer.Start();
			// Store.Instance is a singleton, so each test's constructor replaces the handler with
			// its own list.
			Store.Instance.OnStoreCatchException = moErrors.Add;
		}

		public void Dispose()
		{
			moServer.Stop();
		}

		#region Helpers

		/// <summary>
		/// Shows the Store and runs the script on it once it is up. A message box is counted and
		/// closed. Returns what ShowStore returned, or null when the script left the Store open.
		/// </summary>
		private bool? RunStore(Action<ucStore> script)
		{
			Form oForm = null;
			bool bScriptDone = false, bClosed = false, bLeftOpen = false;
			Exception oFailure = null;
			EventHandler oStart = null;
			// Application.Idle first fires once ShowDialog's modal loop is running. The handler
			// unsubscribes first, so the script runs only once.
			oStart = delegate
			{
				Application.Idle -= oStart;
				oForm = Application.OpenForms[0];
				oForm.FormClosed += delegate { bClosed = true; };
				try
				{
					// ShowStore adds the ucStore as the form's only control, so it is Controls[0].
					script((ucStore)oForm.Controls[0]);
				}
				catch (Exception ex)
				{
					// Caught here so that a failed assertion does not escape into the message
					// loop. It is rethrown after ShowStore returns.
					oFailure = ex;
				}
				bScriptDone = true;
			};
			// A timer of its own, since it must also tick while a message box's loop runs in the script.
			System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer { Interval = 50 };
			oTimer.Tick += delegate
			{
				// A second open form is counted as a message box and closed.
				if (Application.OpenForms.Count > 1)
				{
					miMessageBoxes++;
					Application.OpenForms[1].Close();
				}
				else if (bScriptDone && !bClosed)
				{
					// The script finished but the Store is still open. The form is closed so
					// ShowStore returns, and the result is reported as null.
					bLeftOpen = true;
					oForm.Close();
				}
			};
			Application.Idle += oStart;
			oTimer.Start();
			bool bRegistered = Store.Instance.ShowStore(Guid.NewGuid());
			oTimer.Dispose();
			if (oFailure != null)
				throw new Exception("The script failed", oFailure);
			// The xUnit Assert.True and Assert.False overloads for bool? fail on null, so a test
			// using them also fails when the Store was left open.
			return bLeftOpen ? (bool?)null : bRegistered;
		}

		private static void PumpUntil(Func<bool> done)
		{
			// Gives up with a failed assertion after 30 seconds.
			DateTime dEnd = DateTime.Now.AddSeconds(30);
			while (!done())
			{
				Assert.True(DateTime.Now < dEnd, "timed out");
				// Lets queued window messages run, so the view can change while the script waits.
				// The 10 ms sleep keeps the loop from spinning.
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		private static ucDetails OpenDetails(ucStore store, string email)
		{
			Assert.IsType<ucWelcome>(store.Controls[0]).btnContinue.PerformClick();
			// The Store shows its current view as Controls[0].
			ucDetails oDetails = Assert.IsType<ucDetails>(store.Controls[0]);
			oDetails.txtFullName.Text = "Ann Lee";
			oDetails.txtEmail.Text = email;
			oDetails.txtPassword.Text = "secret";
			return oDetails;
		}

		/// <summary>
		/// Sends the details and waits for the answer to the registration.
		/// </summary>
		private static ucOrderComplete Send(ucStore store, ucDetails details)
		{
			details.btnContinue.PerformClick();
			ucOrderComplete oOrder = Assert.IsType<ucOrderComplete>(store.Controls[0]);
			// Set_SendingToServer is the only state that shows the loader, so once it is hidden
			// one of the other states has been set.
			PumpUntil(() => !oOrder.picLoader.Visible);
			return oOrder;
		}

		/// <summary>
		/// Takes the stopped server's URL and answers the next message with an e-mail check reply.
		/// </summary>
		private static void AnswerWithAnEmailReply(ucStore store)
		{
			HttpListener oListener = new HttpListener();
			// The test server is already stopped, so this listener can take its URL.
			oListener.Prefixes.Add(Connector.ServiceUrl);
			oListener.Start();
			oListener.BeginGetContext(delegate(IAsyncResult result)
			{
				HttpListenerContext oContext = oListener.EndGetContext(result);
				new StreamReader(oContext.Request.InputStream).ReadToEnd();
				// The reply is packed under the Store's own signature, so it is encrypted with the
				// same machine-GUID key as the Store's messages. It holds an e-mail reply where a
				// link-account reply is expected.
				byte[] aReply = Encoding.ASCII.GetBytes(Pack.PackMessage(new Envelope { Signature = store.Signature, Response = new Response_EmailIsAvailable() }).Body);
				oContext.Response.Close(aReply, true);
				// Only one message is answered, and then the URL is freed.
				oListener.Close();
			}, null);
		}

		/// <summary>
		/// Registers the e-mail at the server as another machine would.
		/// </summary>
		private static void RegisterAtServer(string email)
		{
			uMessage oMessage = Pack.PackMessage(new Envelope
			{
				Signature = new Signature { MachineGuid = Guid.NewGuid() },
				Request = new Request_CreateAndLinkAccount_Free { email = email }
			});
			// A free-creation request adds the e-mail to the server's set, so later checks find it
			// taken and a second creation is refused.
			new Connector().Service.IncomingMessage(oMessage.Body, oMessage.Key);
		}

		#endregion

		#region Jobs

		[Fact]
		public void OpenShowsWelcomeAndCancelLeavesUnregistered()
		{
			Assert.False(RunStore(store => Assert.IsType<ucWelcome>(store.Controls[0]).btnCancel.PerformClick()));
		}

		[Fact]
		public void DetailsRefuseAnEmptyBoxAndATakenEmailThenGoOn()
		{
			RegisterAtServer("taken@example.com");
			RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, string.Empty);
				// The empty-box check returns before any server call. moErrors staying empty while
				// the server is down proves that no call was made.
				moServer.Stop();
				oDetails.btnContinue.PerformClick();
				Assert.Equal("Please enter your full name, e-mail and password.", oDetails.lblMessage.Text);
				Assert.Empty(moErrors);
				moServer.Start();
				oDetails.txtEmail.Text = "taken@example.com";
				oDetails.btnContinue.PerformClick();
				Assert.Equal("This e-mail is already registered.", oDetails.lblMessage.Text);
				// A taken e-mail keeps the Details view.
				Assert.Same(oDetails, store.Controls[0]);
				oDetails.txtEmail.Text = "ann@example.com";
				Send(store, oDetails);
			});
			// Neither refusal raised a message box.
			Assert.Equal(0, miMessageBoxes);
		}

		[Fact]
		public void BackOnDetailsGivesAFreshWelcome()
		{
			RunStore(delegate(ucStore store)
			{
				ucWelcome oWelcome = (ucWelcome)store.Controls[0];
				OpenDetails(store, "ann@example.com").btnBack.PerformClick();
				// Back builds a new Welcome instance instead of showing the first one again.
				Assert.NotSame(oWelcome, Assert.IsType<ucWelcome>(store.Controls[0]));
			});
		}

		[Fact]
		public void FreeRegistrationSucceedsAndCloseReportsRegistered()
		{
			Assert.True(RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, "ann@example.com");
				oDetails.btnContinue.PerformClick();
				ucOrderComplete oOrder = Assert.IsType<ucOrderComplete>(store.Controls[0]);
				// The sending state names the e-mail.
				Assert.Contains("ann@example.com", oOrder.lblMessage.Text);
				PumpUntil(() => !oOrder.picLoader.Visible);
				Assert.Equal("Your account is ready. Thank you for registering.", oOrder.lblMessage.Text);
				oOrder.btnClose.PerformClick();
			}));
		}

		[Fact]
		public void FailedSendReportsTheErrorAndRetrySucceeds()
		{
			Assert.True(RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, "ann@example.com");
				// Runs after ucStore's own e-mail check, so the server goes down just before the send.
				oDetails.OnValidateEmail += delegate { moServer.Stop(); return ucStore.EmailValidationResult.EmailIsValid; };
				ucOrderComplete oOrder = Send(store, oDetails);
				Assert.True(oOrder.btnRetry.Visible);
				Assert.False(oOrder.btnClose.Visible);
				// WebClient throws a WebException when the server cannot be reached, and the Store
				// reports it once.
				Assert.Contains("WebException", Assert.Single(moErrors));
				moServer.Start();
				oOrder.btnRetry.PerformClick();
				PumpUntil(() => !oOrder.picLoader.Visible);
				oOrder.btnClose.PerformClick();
			}));
		}

		[Fact]
		public void ManualActivationRefusesTheKeyThenBackAndClose()
		{
			// The AccountServer answers every licence-key request with Refused. Closing from the
			// activation view leaves the Store unregistered.
			Assert.False(RunStore(delegate(ucStore store)
			{
				Assert.IsType<ucWelcome>(store.Controls[0]).btnActivateAccount.PerformClick();
				ucManualActivation oActivation = Assert.IsType<ucManualActivation>(store.Controls[0]);
				oActivation.txtEmail.Text = "ann@example.com";
				oActivation.txtLicenseKey.Text = "AAAA-BBBB-CCCC";
				oActivation.btnActivate.PerformClick();
				Assert.Equal("The licence key was not accepted.", oActivation.lblMessage.Text);
				oActivation.btnBack.PerformClick();
				Assert.IsType<ucWelcome>(store.Controls[0]).btnActivateAccount.PerformClick();
				Assert.IsType<ucManualActivation>(store.Controls[0]).btnClose.PerformClick();
			}));
		}

		#endregion

		#region Error paths

		[Fact]
		public void UnreachableServerOnDetailsShowsAMessageBoxAndStays()
		{
			moServer.Stop();
			RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, "ann@example.com");
				oDetails.btnContinue.PerformClick();
				Assert.Same(oDetails, store.Controls[0]);
				// The message was cleared before the check, and a failed server call leaves it
				// empty.
				Assert.Equal(string.Empty, oDetails.lblMessage.Text);
			});
			// The unreachable server gave one message box and one reported error.
			Assert.Equal(1, miMessageBoxes);
			Assert.Contains("WebException", Assert.Single(moErrors));
		}

		[Fact]
		public void RefusedRegistrationShowsAServerErrorWithoutRetry()
		{
			// The server-error state offers no button, so the script leaves the Store open and
			// RunStore closes it.
			RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, "ann@example.com");
				// Another machine takes the e-mail between the check and the send.
				oDetails.OnValidateEmail += delegate { RegisterAtServer("ann@example.com"); return ucStore.EmailValidationResult.EmailIsValid; };
				ucOrderComplete oOrder = Send(store, oDetails);
				Assert.Equal("The server could not complete your registration. Please contact the Support Department.", oOrder.lblMessage.Text);
				Assert.False(oOrder.btnRetry.Visible || oOrder.btnClose.Visible);
			});
		}

		[Fact]
		public void ReplyOfAnotherTypeToTheSendShowsAServerError()
		{
			RunStore(delegate(ucStore store)
			{
				ucDetails oDetails = OpenDetails(store, "ann@example.com");
				oDetails.OnValidateEmail += delegate { moServer.Stop(); AnswerWithAnEmailReply(store); return ucStore.EmailValidationResult.EmailIsValid; };
				ucOrderComplete oOrder = Send(store, oDetails);
				// A reply of the wrong type is not reported as an error, yet it shows the
				// server-error state.
				Assert.Empty(moErrors);
				Assert.Equal("The server could not complete your registration. Please contact the Support Department.", oOrder.lblMessage.Text);
			});
		}

		[Fact]
		public void ManualActivationNeedsAKeyAndSaysWhenTheServerIsDown()
		{
			moServer.Stop();
			RunStore(delegate(ucStore store)
			{
				Assert.IsType<ucWelcome>(store.Controls[0]).btnActivateAccount.PerformClick();
				ucManualActivation oActivation = Assert.IsType<ucManualActivation>(store.Controls[0]);
				oActivation.txtEmail.Text = "ann@example.com";
				oActivation.btnActivate.PerformClick();
				// A missing key is refused before any server call, so moErrors stays empty.
				Assert.Equal("Please enter your e-mail and licence key.", oActivation.lblMessage.Text);
				Assert.Empty(moErrors);
				oActivation.txtLicenseKey.Text = "AAAA-BBBB-CCCC";
				oActivation.btnActivate.PerformClick();
				// With no answer from the server, the state is NotKnown, which gives this message
				// and one reported error.
				Assert.Equal("The server could not be reached. Please try again later.", oActivation.lblMessage.Text);
				Assert.Single(moErrors);
			});
		}

		#endregion
	}
}
