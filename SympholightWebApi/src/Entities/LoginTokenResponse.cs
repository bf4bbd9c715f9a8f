namespace SympholightWebApi.Entities
{
	/// <summary>
	/// A token that is returned when a user logs in. This token must be used
	/// in subsequent requests to the system.
	/// </summary>
	public class LoginTokenResponse
	{
		/// <summary>
		/// Parameterless constructor leaves Token empty and Expires at the local time of
		/// construction.
		/// </summary>
		public LoginTokenResponse()
		{
		}

		/// <summary>
		/// Both values are stored as given; a null token replaces the empty-string default.
		/// </summary>
		public LoginTokenResponse(string token, System.DateTime expires)
		{
			Token = token;
			Expires = expires;
		}

		/// <summary>
		/// The session token for the user.
		/// </summary>
		public string Token { get; set; } = string.Empty;

		/// <summary>
		/// Estimated time where token will no longer be valid.
		/// </summary>
		public System.DateTime Expires { get; set; } = System.DateTime.Now;
	}
}
