// Stand-in for the store's account server, a sign-in service that cannot be had here. It keeps
// registered e-mails in memory for the run and, standing in for the licence server too, never
// accepts a licence key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using uCommunication;

namespace StoreServer
{
	public class AccountServer
	{
		private readonly HttpListener moListener = new HttpListener();
		private readonly HashSet<string> moRegistered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public AccountServer(string url)
		{
			moListener.Prefixes.Add(url);
		}

		public void Start()
		{
			moListener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			moListener.Stop();
		}

		private void Listen()
		{
			while (moListener.IsListening)
			{
				HttpListenerContext oContext;
				try
				{
					oContext = moListener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}

				try
				{
					Envelope oRequest = Pack.DecryptMessage(new StreamReader(oContext.Request.InputStream).ReadToEnd(), oContext.Request.Headers["Key"]);
					Envelope oReply = new Envelope { Signature = oRequest.Signature, Response = Answer(oRequest.Request) };
					byte[] aReply = Encoding.ASCII.GetBytes(Pack.PackMessage(oReply).Body);
					oContext.Response.OutputStream.Write(aReply, 0, aReply.Length);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Bad request: " + ex.Message);
					oContext.Response.StatusCode = 400;
				}
				oContext.Response.Close();
			}
		}

		private Response Answer(Request request)
		{
			Request_CheckEmailIsAvailable oCheck = request as Request_CheckEmailIsAvailable;
			if (oCheck != null)
			{
				Console.WriteLine("CheckEmailIsAvailable " + oCheck.email);
				return new Response_EmailIsAvailable { Available = !moRegistered.Contains(oCheck.email) };
			}

			Request_CreateAndLinkAccount_Free oFree = request as Request_CreateAndLinkAccount_Free;
			if (oFree != null)
			{
				Console.WriteLine("CreateAndLinkAccount_Free " + oFree.email);
				return new Response_LinkAccount { State = moRegistered.Add(oFree.email) ? LinkAccountState.Succeeded : LinkAccountState.Refused };
			}

			// A licence key: the licence server this stands in for is not to be had, so no key is accepted.
			Console.WriteLine("CreateAndLinkAccount " + ((Request_CreateAndLinkAccount)request).email);
			return new Response_LinkAccount { State = LinkAccountState.Refused };
		}

		/// <summary>
		/// Serves on the URL given as the one argument, else on the store service URL setting.
		/// </summary>
		public static void Main(string[] args)
		{
			string sUrl = args.Length > 0 ? args[0] : Connector.ServiceUrl;
			new AccountServer(sUrl).Start();
			Console.WriteLine("Stand-in store server on " + sUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
