namespace EmbeddedStore
{
	internal static class BasicConstant
	{
		/// <summary>
		/// The store registers a free account; this version has the free-activation wizard only.
		/// </summary>
		internal const bool PromoAction_FreeActivation = true;
	}
}
