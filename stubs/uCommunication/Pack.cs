// Stand-in for the maker's uCommunication client library, which cannot be had here: packs an
// Envelope as XML, encrypted with DES under an 8-character key, and unpacks it again.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace uCommunication
{
	/// <summary>
	/// A packed message: the encrypted envelope as Base64 and the key it was encrypted with.
	/// </summary>
	public class uMessage
	{
		public string Body;
		public string Key;
	}

	public static class Pack
	{
		private static readonly XmlSerializer moSerializer = new XmlSerializer(typeof(Envelope));

		/// <summary>
		/// Serialises and encrypts the envelope under the first 8 characters of its machine GUID.
		/// </summary>
		public static uMessage PackMessage(Envelope envelope)
		{
			string sKey = envelope.Signature.MachineGuid.ToString().Substring(0, 8);
			StringWriter oWriter = new StringWriter();
			moSerializer.Serialize(oWriter, envelope);
			byte[] aPlain = Encoding.UTF8.GetBytes(oWriter.ToString());
			using (ICryptoTransform oTransform = CreateDes(sKey).CreateEncryptor())
				return new uMessage { Body = Convert.ToBase64String(oTransform.TransformFinalBlock(aPlain, 0, aPlain.Length)), Key = sKey };
		}

		/// <summary>
		/// Decrypts a packed body with the key and reads the envelope out of it.
		/// </summary>
		public static Envelope DecryptMessage(string body, string key)
		{
			byte[] aCipher = Convert.FromBase64String(body);
			using (ICryptoTransform oTransform = CreateDes(key).CreateDecryptor())
				return (Envelope)moSerializer.Deserialize(new StringReader(Encoding.UTF8.GetString(oTransform.TransformFinalBlock(aCipher, 0, aCipher.Length))));
		}

		private static DES CreateDes(string key)
		{
			DES oDes = DES.Create();
			oDes.Key = oDes.IV = Encoding.ASCII.GetBytes(key);
			return oDes;
		}
	}
}
