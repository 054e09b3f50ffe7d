using System;
using EmbeddedStore;

namespace Example
{
	/// <summary>
	/// A host program: shows the Store for this machine and says whether the user registered.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Store.Instance.OnStoreCatchException = Console.WriteLine;
			bool bRegistered = Store.Instance.ShowStore(args.Length > 0 ? new Guid(args[0]) : Guid.NewGuid());
			Console.WriteLine(bRegistered ? "registered" : "not registered");
		}
	}
}
