namespace SimpleLogB
{
	/// <summary>
	/// Every member resolves the configured provider anew and constructs a fresh instance, so no
	/// provider state survives between calls.
	/// </summary>
	public class SimpleLog
	{
		/// <summary>
		/// Gets the name of the logging granularity provider loaded by instance calls.
		/// </summary>
		public static string ProviderName
		{
			get 
			{
				SimpleLogProvider instance = SimpleLogProvider.Instance();
				return instance.Name;
			}
		}

		/// <summary>
		/// Gets the description of the logging granularity provider loaded by instance calls.
		/// </summary>
		public static string ProviderDescription 
		{
			get
			{
				SimpleLogProvider instance = SimpleLogProvider.Instance();
				return instance.Description;
			}
		}

		public static System.Collections.ICollection GetLogList() 
		{
			SimpleLogProvider instance = SimpleLogProvider.Instance();
			return instance.GetLogList();
		}

		public static void WriteLog(string pageName, string userHostAddress) 
		{
			SimpleLogProvider instance = SimpleLogProvider.Instance();
			instance.WriteLog(pageName, userHostAddress);
		}
	}
}
