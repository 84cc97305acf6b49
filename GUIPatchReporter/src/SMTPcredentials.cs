/*
 * Holds the settings for sending mail through an SMTP server and gives out the password in
 * encrypted form through an _Encrypt instance. The default constructor builds that encryptor, and
 * the copying constructor reuses the source's encryptor.
 */
using System.Collections.Generic;

public class SMTPcredentials
{
	protected _Encrypt enc;

	public string smtp_server;
	public string user;
	public string password;
	public string MailFrom;
	public int port;
	public bool ssl;
	public bool tls;
	public string Name;
	public string MailtoName;
	public List<string> Mailto;

	public SMTPcredentials(SMTPcredentials creds)
	{
		this.smtp_server = creds.smtp_server;
		this.user = creds.user;
		this.password = creds.password;
		this.MailFrom = creds.MailFrom;
		this.port = creds.port;
		this.ssl = creds.ssl;
		this.tls = creds.tls;
		this.Name = creds.Name;
		this.MailtoName = creds.MailtoName;
		// Only the reference is copied, so both instances share one recipient list and changes to
		// either list show up in the other.
		this.Mailto = creds.Mailto;
		this.enc = creds.enc;
	}

	public SMTPcredentials()
	{
		this.port = 25;
		string empty = "";
		this.user = empty;
		this.password = empty;
		this.smtp_server = "127.0.0.1";
		this.MailFrom = empty;
		this.ssl = false;
		this.tls = false;
		this.Name = empty;
		this.MailtoName = empty;
		this.Mailto = new List<string>();
		this.enc = new _Encrypt("ENCRYPTION_KEY_PLACEHOLDER");
	}

	public string getCryptPass()
	{
		// An empty password yields an empty string without calling the encryptor.
		if(password.Length == 0) {
			return "";
		}

		return enc.StrTxtToEncrypted(password);
	}
}
