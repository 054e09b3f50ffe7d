// Stand-in for the maker's uCommunication client library, which cannot be had here: the message
// types the store sends to its account server and reads back, with only the members it uses.
using System;
using System.Xml.Serialization;

namespace uCommunication
{
	/// <summary>
	/// Identifies the machine a message comes from; its GUID also gives the message key.
	/// </summary>
	public class Signature
	{
		public Guid MachineGuid;
	}

	/// <summary>
	/// What travels between the store and its server: the signature and one request or response.
	/// </summary>
	public class Envelope
	{
		public Signature Signature;
		public Request Request;
		public Response Response;
	}

	[XmlInclude(typeof(Request_CheckEmailIsAvailable))]
	[XmlInclude(typeof(Request_CreateAndLinkAccount))]
	[XmlInclude(typeof(Request_CreateAndLinkAccount_Free))]
	public class Request
	{
	}

	public class Request_CheckEmailIsAvailable : Request
	{
		public string email;
	}

	/// <summary>
	/// Creates an account and links it to a licence key.
	/// </summary>
	public class Request_CreateAndLinkAccount : Request
	{
		public string email;
		public string license;
		public string password;
	}

	/// <summary>
	/// Creates an account under the free activation, with no licence key.
	/// </summary>
	public class Request_CreateAndLinkAccount_Free : Request
	{
		public string email;
		public string password;
		public string fullname;
	}

	[XmlInclude(typeof(Response_EmailIsAvailable))]
	[XmlInclude(typeof(Response_LinkAccount))]
	public class Response
	{
	}

	public class Response_EmailIsAvailable : Response
	{
		public bool Available;
	}

	public enum LinkAccountState
	{
		NotKnown,
		Succeeded,
		Refused
	}

	public class Response_LinkAccount : Response
	{
		public LinkAccountState State;
	}
}
