using System;
using System.Diagnostics;

namespace WinApiLib
{
	public class DebugHelper
	{
		/// <summary>
		/// Type, message and stack of the exception and of each inner exception.
		/// </summary>
		public static string GetDetails(Exception ex)
		{
			string details = "";
			for (Exception e = ex; e != null; e = e.InnerException)
			{
				details += e.GetType().FullName + ": " + e.Message + "\r\n" + e.StackTrace + "\r\n";
			}
			return details;
		}

		public static void WriteDetails(Exception ex)
		{
			Trace.WriteLine(GetDetails(ex));
		}
	}
}
