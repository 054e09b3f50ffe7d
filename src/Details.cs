namespace EmbeddedStore
{
	/// <summary>
	/// What the user enters on the Details view.
	/// </summary>
	internal class CustomerDetails
	{
		internal string Email;
		internal string Password;
		internal string FullName;
	}

	/// <summary>
	/// The licence an account is linked to; empty under the free activation.
	/// </summary>
	internal class LicensingDetails
	{
		internal string License;
		internal string CustomerEmail;
	}

	/// <summary>
	/// Everything a registration sends: the user's details and the licence details.
	/// </summary>
	internal class CompleteDetails
	{
		internal CustomerDetails UserEnterDetails;
		internal LicensingDetails UserLicenseDetails;
	}
}
