using System;
using System.Net.Mail;

namespace Def.Log
{
	/// <summary>
	/// Representuje naslouchač zpráv pro logování do emailu.
	/// </summary>
	public class EmailLogListener : LogListener
	{
		private string _fromEmail;
		private string _toEmail;
		private string _subject = "Error Logging";

		/// <param name="fromEmail">Od.</param>
		/// <param name="toEmail">Komu.</param>
		public EmailLogListener(string fromEmail, string toEmail)
		{
			// Only Error passes by default; Write skips any message whose level compares greater
			// than LogLevel.
			LogLevel = Log.LogLevel.Error;
			FromEmail = fromEmail;
			ToEmail = toEmail;
		}

		/// <param name="fromEmail">Od.</param>
		/// <param name="toEmail">Komu.</param>
		/// <param name="subject">Předmět.</param>
		public EmailLogListener(string fromEmail, string toEmail, string subject)
		{
			LogLevel = Log.LogLevel.Error;
			FromEmail = fromEmail;
			ToEmail = toEmail;
			Subject = subject;
		}

		/// <summary>
		/// Emailová adresa odesílatele.
		/// </summary>
		public string FromEmail
		{
			get
			{
				return _fromEmail;
			}
			private set
			{
			    // An address rejected by IsValidEmailAddress, null included, throws
			    // ArgumentException, so the constructors fail too.
			    CheckEmail(value);
			    _fromEmail = value;
			}
		}

		/// <summary>
		/// Emailová adresa.
		/// </summary>
		public string ToEmail
		{
			get
			{
				return _toEmail;
			}
			private set
			{
			    CheckEmail(value);
			    _toEmail = value;
			}
		}

		/// <summary>
		/// SMTP server pro odeslání emailu.
		/// </summary>
		public string SmtpServer { get; set; }

		/// <summary>
		/// Předmět emailu.
		/// </summary>
		public string Subject
		{
			get
			{
				return _subject;
			}
			set
			{
				_subject = value;
			}
		}

	    private static void CheckEmail(string email)
	    {
            if (!email.IsValidEmailAddress())
                throw new ArgumentException(String.Format("'{0}' is not a valid e-mail address.", email), "email");
	    }

		private bool _enabled = true;

		/// <summary>
		/// Zapíše chybu/chyby do emailu.
		/// </summary>
		/// <param name="message">Text.</param>
		/// <param name="logLevel">Úroveň logování.</param>
		public override void Write(string message, LogLevel logLevel)
		{
			// pokud je zakázáno (při selhání)
			if (!_enabled)
			{
				// After a failed send, the next message is dropped and the listener is re-enabled,
				// so sending is retried with the message after it.
				_enabled = true;
				return;
			}

			// pokud je úroveň logování nižší, než nastavená, nepokračuj
			if (logLevel > LogLevel)
			{
				return;
			}

			// Any failure while building or sending the mail is swallowed and only switches the
			// listener off for one message.
			try
			{
				using (MailMessage mail = new MailMessage(FromEmail, ToEmail, Subject, message))
				using (SmtpClient smtpClient = new SmtpClient(SmtpServer))
				{
					smtpClient.Send(mail);
				}
			}
			catch
			{
				// zakázat, pokud logování do emailu selhalo a pokračovat
				_enabled = false;
			}
		}
	}
}
