namespace DorraRix
{
    /// <summary>
    /// Strips NUL characters from a reply; other characters keep their order, and a reply of only
    /// NULs comes back empty.
    /// </summary>
    public class ResponseCleaner
	{
		// This method replaces any Unicode char that equals 0 with an empty string.
		public static string CleanResponse(string msg) 
		{
			string result = string.Empty;
			foreach(char c in msg) 
			{
				if(c != (char)0x0) 
				{
					result += c;
				}
			}
			return result;
		}
	}
}
