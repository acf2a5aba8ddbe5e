using System;

namespace Garbera.Util.Mail.Pop3
{
	/// <summary>
	/// This exception is thrown when POP3 server returns error (-ERR)
	/// </summary>
	public class Pop3Exception : System.ApplicationException
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public Pop3Exception()
		{		
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="ErrorMessage">Exception text</param>
		public Pop3Exception(string ErrorMessage) : base (ErrorMessage)
		{		
		}		
	}
}
