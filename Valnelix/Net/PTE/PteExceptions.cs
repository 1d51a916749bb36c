using System;
using System.Collections.Generic;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE
{
	public class PteException : Exception
	{
		/// <summary>
		/// The list is static and is never cleared here. Each script is added at most once, across
		/// all exceptions.
		/// </summary>
		public static List<PteScript> TraceBack = new List<PteScript>(0);
		
		public PteException(PteScript prog, string err) : base(err)
		{
			if (!TraceBack.Contains(prog)) {
				TraceBack.Add(prog);
			}
		}

		/// <summary>
		/// The message is the script text, a CRLF, and then err formatted with list.
		/// </summary>
		public PteException(PteScript prog, string err, params object[] list) : base(prog.ToString() + "\r\n" + String.Format(err, list) )
		{
			if (!TraceBack.Contains(prog)) {
				TraceBack.Add(prog);
			}
		}
		
		public PteException(string err) : base(err)
		{
		}
		
		public PteException(string err, params object[] list) : base( String.Format(err, list) )
		{
		}
	}

	public class PteExit : Exception
	{
		public PteExit(string msg) : base(msg)
		{
		}
	}
	
    public class PteEOB : Exception
    {
	    public PteEOB () : base()
        {}
    }

}
