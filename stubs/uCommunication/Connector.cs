// Stand-in for the maker's uCommunication client library, which cannot be had here: sends a
// packed message to the store's account server over HTTP and returns the reply.
using System;
using System.Net;

namespace uCommunication
{
	public class Connector
	{
		/// <summary>
		/// The account server's URL: the STORE_SERVICE_URL environment variable, else this machine.
		/// </summary>
		public static string ServiceUrl
		{
			get { return Environment.GetEnvironmentVariable("STORE_SERVICE_URL") ?? "http://localhost:8731/"; }
		}

		public readonly StoreService Service = new StoreService();
	}

	public class StoreService
	{
		/// <summary>
		/// Posts the packed body, with its key in the Key header, and returns the reply text.
		/// A server that cannot be reached throws.
		/// </summary>
		public string IncomingMessage(string body, string key)
		{
			using (WebClient oClient = new WebClient())
			{
				oClient.Headers["Key"] = key;
				return oClient.UploadString(Connector.ServiceUrl, body);
			}
		}
	}
}
