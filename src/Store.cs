using System;
using System.Windows.Forms;

namespace EmbeddedStore
{
	/// <summary>
	/// The host's entry to the Store.
	/// </summary>
	public class Store
	{
		public static readonly Store Instance = new Store();

		/// <summary>
		/// Receives, as text, the errors the Store meets while it talks to its server.
		/// </summary>
		public CatchExceptionDelegate OnStoreCatchException;

		private Store()
		{
		}

		/// <summary>
		/// Shows the Store in a modal window for the machine with the given GUID.
		/// </summary>
		/// <returns>true when the user completed a registration.</returns>
		public bool ShowStore(Guid machineGuid)
		{
			bool bRegistered = false;
			ucStore oStore = new ucStore();
			oStore.Signature = new uCommunication.Signature { MachineGuid = machineGuid };
			using (Form oForm = new Form())
			{
				oForm.Text = "Store";
				oForm.FormBorderStyle = FormBorderStyle.FixedDialog;
				oForm.ClientSize = oStore.Size;
				oForm.Controls.Add(oStore);
				oStore.OnClose_JustExit += delegate { oForm.Close(); };
				oStore.OnClose_AfterRegister += delegate { bRegistered = true; oForm.Close(); };
				oStore.Open();
				oForm.ShowDialog();
				oStore.Close();
			}
			return bRegistered;
		}
	}
}
