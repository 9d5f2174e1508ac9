namespace Def.Log
{
	/// <summary>
	/// Abstraktní naslouchač logování.
	/// </summary>
	public abstract class LogListener
	{
		/// <summary>
		/// Zapíše informace do logu.
		/// </summary>
		/// <param name="message">Zpráva.</param>
		/// <param name="logLevel">Úroveň logování.</param>
		public abstract void Write(string message, LogLevel logLevel);

		/// <summary>
		/// Nastavuje úroveň logování.
		/// </summary>
		public LogLevel? LogLevel { get; set; }
	}
}
