namespace Garbera.Util.Mail.Pop3
{
	/// <summary>
	/// Stores the message IDs and the UIDs (for POP3 dynamic message ID
	/// number assignment)
	/// </summary>
	public struct EmailUid
	{
		/// <summary>
		/// This is a mutable struct, so assigning a field on a copy leaves the stored value
		/// unchanged.
		/// </summary>
		public int EmailId;
		public string Uid;

		/// <summary>
		/// Email Unique ID
		/// </summary>
		/// <param name="EmailId">Server's assigned ID - can change</param>
		/// <param name="Uid">POP3 server's unique ID for the msg</param>
		public EmailUid(int EmailId, string Uid)
		{
			this.EmailId = EmailId;
			this.Uid = Uid;
		}
	}
}
