namespace Library
{
	public enum CredFormMode
	{
		/// <summary>
		/// Add is zero, so the default enum value means add mode.
		/// </summary>
		CredentialAdd = 0,
		CredentialEdit,
		// The same modes under the names the credential form uses.
		Create = CredentialAdd,
		View = CredentialEdit
	}
}
