using System;

namespace Valnelix.Util
{
	/// <summary>
	/// An error whose message is meant for the user.
	/// </summary>
	public class PWException : Exception
	{
		public PWException(string message)
			: base(message)
		{
		}

		public PWException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
