namespace ChartboostSDK
{
	/// <summary>
	/// Enumeration describing types of CBClickErrors.
	/// </summary>
	public enum CBClickError {
		
		/// <summary>
		/// No associated URI.
		/// </summary>
		UriInvalid = 0,
		
		/// <summary>
		/// Cannot handle URI.
		/// </summary>
		UriUnrecognized,
		
		/// <summary>
		/// Age gate not confirmed.
		/// </summary>
		AgeGateFailure,
		
		/// <summary>
		/// Server returned an unarseable result.
		/// </summary>
		Internal
	}
}
