namespace Def.Log
{
	/// <summary>
	/// Úroveň logování.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Chyby.
		/// </summary>
		Error = 0,
		/// <summary>
		/// Varování.
		/// </summary>
		Warning = 1,
		/// <summary>
		/// Informace.
		/// </summary>
		Info = 2,
		/// <summary>
		/// Ladicí výpisy.
		/// </summary>
		Debug = 3,
	}
}
