/*
 * Wraps one process-wide SFTP session from the Chilkat library and logs every failure through the
 * shared _GUIlog. Callers get the instance from getInstance, call setAuth to store the host and
 * credentials, and then call connect. Most file methods call connect again when the session has
 * dropped, reusing the stored credentials. getEntries produces the directory listings; getFiles
 * and getDirs filter them by entry type, and getUniqueFileName builds on getFiles. Failures are
 * reported by logging and returning false, null or an empty list, not by throwing.
 */
using System;
using System.Collections.Generic;
using Chilkat;

public class Sftp_class
{
	/// <summary>
	/// getInstance reads this slot, and disconnect clears it so that the next getInstance builds a
	/// new session.
	/// </summary>
	protected static Sftp_class single = null;

	protected _GUIlog log;
	protected Chilkat.SFtp sftp;
	protected string username;
	protected string password;
	protected string host;
	protected int port;

	/// <summary>
	/// Only setAuth sets this to true, and connect refuses to run until it is true.
	/// </summary>
	protected bool authConfigured;

	public bool verbose;

	// Sftp_class will be a singleton
	public Sftp_class()
	{
		log = _GUIlog.getInstance();
		verbose = false;

		sftp = new Chilkat.SFtp();
		// Subscribes onAbortCheck so that the library's abort-check events get logged.
		sftp.OnAbortCheck += new Chilkat.SFtp.AbortCheckEventHandler(this.onAbortCheck);

		bool success;
		// A failed unlock is only logged, so the constructor still returns an instance.
		success = sftp.UnlockComponent("CHILKAT_UNLOCK_CODE_PLACEHOLDER");
		if (success != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			log.write("ERROR: unlocking sftp", LogType.Error);
		}

		authConfigured = false;
	}

	/// <summary>
	/// Creates the instance on the first call and returns that same instance afterwards, until
	/// disconnect clears it.
	/// </summary>
	public static Sftp_class getInstance()
	{
		if (single == null) {
			single = new Sftp_class();
		}

		return single;
	}

	// to authenticate do setAuth() followed by connect();
	public void setAuth(string username, string password, string host, int port)
	{
		// Only stores the values; no network traffic happens until connect.
		this.username = username;
		this.password = password;
		this.host = host;
		this.port = port;

		authConfigured = true;
	}

	public bool connect()
	{
		// Make sure a connection and handshake was established
		if (!authConfigured) {
			// Without setAuth there is no host or credentials to use, so the call fails early.
			log.write("Error credentials not configured.");
			return false;
		}

		// ConnectTimeoutMs = 5 seconds
		sftp.ConnectTimeoutMs = 5000;

		// IdleTimeoutMs = 60 seconds
		sftp.IdleTimeoutMs = 60000;

		bool success;
		// The steps must run in this order: connect, password authentication, then SFTP subsystem
		// initialization. The first failure logs the library's error text and returns false.
		success = sftp.Connect(host, port);
		if (success != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		// Authenticate with the SSH server using password authentication.
		success = sftp.AuthenticatePw(username, password);
		if (success != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		// After authenticating, the SFTP subsystem is initialized.
		success = sftp.InitializeSftp();
		if (success != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		return true;
	}

	public byte[] getFile(string file)
	{
		if (!sftp.IsConnected) {
			// connect's result is not checked, so a failed reconnect shows up as a download error
			// below.
			connect();
		}

		bool success;

		Chilkat.BinData bd = new Chilkat.BinData();

		// Reads the whole remote file into memory; null signals failure.
		success = sftp.DownloadBd(file, bd);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			string msg = "Error getFile() downlading BD file: " + file;
			log.write(msg, LogType.Error);
			return null;
		}

		return bd.GetBinary();
	}

	// only on the current dir
	// only reads the files, no directories
	// no Mask
	public List<string> getFiles(string path)
	{
		return getFiles(path, "*.*");
	}

	public List<string> getFiles(string path, string mask)
	{
		List<Chilkat.SFtpFile> all = getEntries(path);

		List<string> files = new List<string>();

		var enumerate = all.GetEnumerator();
		while (enumerate.MoveNext()) {
			var entry = enumerate.Current;

			// Keeps regular files only, so directories and any other non-regular entries are
			// dropped.
			if (entry.IsRegular) {
				files.Add(entry.Filename);
			}
		}

		return files;
	}

	public List<string> getDirs(string path)
	{
		List<Chilkat.SFtpFile> all = getEntries(path);

		List<string> files = new List<string>();

		var enumerate = all.GetEnumerator();
		while (enumerate.MoveNext()) {
			var entry = enumerate.Current;

			if (entry.IsDirectory) {
				files.Add(entry.Filename);
			}
		}

		return files;
	}

	//only on the current dir
	public List<SFtpFile> getEntries(string path)
	{
		// make sure the connection stills open
		if (!sftp.IsConnected) {
			// Since my app might run for hours, we're never sure if the connection is still open.
			connect();
		}

		int i;
		List<Chilkat.SFtpFile> files = new List<Chilkat.SFtpFile>();
		SFtpFile fileObject;
		SFtpDir dirListing;

		// Open a directory on the server..
		string handle = sftp.OpenDir(path);
		// On failure the empty list is returned, so callers cannot tell a failed listing from an
		// empty directory.
		if (sftp.LastMethodSuccess != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			log.write("Error: getEntries() opening path", LogType.Error);
			return files;
		}
		// Read the directory listing
		dirListing = sftp.ReadDir(handle);
		if (sftp.LastMethodSuccess != true) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			log.write("Error: getEntries() ReadDir", LogType.Error);
			// The handle is closed before returning so it is not left open on the server.
			sftp.CloseHandle(handle);
			return files;
		}

		// Close the directory
		bool success = sftp.CloseHandle(handle);
		// A close failure is only logged; the listing already read is still returned.
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			log.write("Error: getEntries() CloseHandle", LogType.Error);
		}

		i = 0;
		// Lists only the direct entries of path, with no recursion.
		while (i < dirListing.NumFilesAndDirs) {
			fileObject = dirListing.GetFileObject(i);

			if (verbose) {
				log.write(fileObject.Filename + " - Bytes: " + System.Convert.ToString(fileObject.Size64));
			}

			files.Add(fileObject);

			i = i + 1;
		}

		return files;
	}

	// beginning in the current $path
	// if $fileName. does not exist then return it, keeping the dir
	// otherwise start adding _1
	// null if it did not find a new path in X attemps
	public string getUniqueFileName(string fileName)
	{
		int i;
		string path = System.IO.Path.GetDirectoryName(fileName);
		// Remote paths use forward slashes, so backslashes from the directory part are converted.
		path = path.Replace("\\", "/");
		string name;
		string ext;
		name = System.IO.Path.GetFileNameWithoutExtension(fileName);
		ext = System.IO.Path.GetExtension(fileName);

		List<string> entries = getFiles(path);
		// When no regular files are listed, or the listing failed, the name is returned unchanged,
		// keeping its original separators.
		if (entries.Count == 0) {
			return fileName;
		}

		string dest;
		dest = name + ext;
		i = 0;
		// Example: for "out/report.txt" where report.txt and report_1.txt exist, i=0 tries
		// report.txt, i=1 tries report_1.txt, and i=2 returns "out/report_2.txt". After report_999
		// the loop ends and null is returned.
		do {
			if (i > 0) {
				dest = name + "_" + i + ext;
			}

			// The match ignores case, so an existing Report.TXT also blocks report.txt.
			if (!isFileInList(entries, dest)) {
				// A name with no directory part comes back without a leading slash.
				return (path.Length > 0 ? path + "/" : "") + dest;
			}

			i++;

		} while (i < 1000);

		return null;
	}

	public bool writeFile(string buffer, string file)
	{
		if (!sftp.IsConnected) {
			connect();
		}

		bool success;

		// createTruncate creates the file or empties an existing one, so any earlier contents are
		// overwritten.
		string outputHandle = sftp.OpenFile(file, "writeOnly", "createTruncate");

		if (!sftp.LastMethodSuccess) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		// Text is written with the "ansi" charset setting; on failure the handle is closed before
		// returning false.
		success = sftp.WriteFileText(outputHandle, "ansi", buffer);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			closeHandle(outputHandle);

			return false;
		}

		return closeHandle(outputHandle);
	}

	public bool writeFile(byte[] buffer, string file)
	{
		if (!sftp.IsConnected) {
			connect();
		}

		bool success;

		string outputHandle = sftp.OpenFile(file, "writeOnly", "createTruncate");

		if (!sftp.LastMethodSuccess) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		// Follows the same open, write and close steps as the text overload, but writes raw bytes.
		success = sftp.WriteFileBytes(outputHandle, buffer);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			closeHandle(outputHandle);
			return false;
		}

		return closeHandle(outputHandle);
	}

	public bool uploadFile(string src, string destination)
	{
		if (!sftp.IsConnected) {
			connect();
		}

		string outputHandle = sftp.OpenFile(destination, "writeOnly", "createTruncate");
		if (!sftp.LastMethodSuccess) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		bool success;
		// Sends the local file src into the remote handle opened above.
		success = sftp.UploadFile(outputHandle, src);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			closeHandle(outputHandle);
			return false;
		}

		return closeHandle(outputHandle);
	}

	public bool download(string srcFile, string dstFile)
	{
		if (!sftp.IsConnected) {
			connect();
		}

		bool success;
		// Saves the remote file straight to the local path dstFile instead of into memory.
		success = sftp.DownloadFileByName(srcFile, dstFile);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			string msg2 = "Error getFile() downlading BD file: " + srcFile;
			log.write(msg2, LogType.Error);
		}

		return success;
	}

	public bool fileExists(string file)
	{
		bool success;
		// Does not reconnect first; any positive result from the library counts as existing.
		success = (sftp.FileExists(file, true) > 0);

		return success;
	}

	public bool remove(string file)
	{
		if (!sftp.IsConnected) {
			connect();
		}

		// Returns the library's success flag without logging its error text.
		return sftp.RemoveFile(file);
	}

	public void disconnect()
	{
		// Clears the buffered data, cache and session log before closing the connection.
		sftp.ClearAccumulateBuffer();
		sftp.ClearCache();
		sftp.ClearSessionLog();
		sftp.Disconnect();

		if (sftp is IDisposable) sftp.Dispose();
		// The slot is cleared only if this object is the shared one. The disposed object must not
		// be reused, and getInstance will build a fresh one.
		if (single == this) single = null;
	}

	protected bool closeHandle(string handle)
	{
		bool success = sftp.CloseHandle(handle);
		if (!success) {
			log.writeMultiLine(sftp.LastErrorText, LogType.Error);
			return false;
		}

		return true;
	}

	protected bool isFileInList(List<string> entries, string filename)
	{
		// Both sides are lowered with the invariant culture, which makes the match
		// case-insensitive and independent of the machine's locale.
		filename = filename.ToLowerInvariant();

		var itemIterator = entries.GetEnumerator();
		while (itemIterator.MoveNext())
		{
			var curEntry = itemIterator.Current;

			if (curEntry.ToLowerInvariant().Equals(filename)) {
				return true;
			}
		}

		return false;
	}


	protected void onAbortCheck(object sender, Chilkat.AbortCheckEventArgs args)
	{
		string str;
		// Only logs the event; args is joined to the message through its ToString.
		str = "sftp aborted! :" + args;
		log.write(str, LogType.Error);
	}

}
