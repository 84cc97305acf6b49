/*
 * Holds one network interface's details as strings and converts them to and from a pipe-delimited
 * line of ten fields, with DNS servers joined by semicolons. ToString gives the full line that
 * fromString parses. ToStringCRC leaves out the two byte counters, so its output stays the same
 * while traffic changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class NetworkInterfaceData
{
	public String IP;
	public String networkMask;
	public String gateway;
	public List<String> DNS;
	public String MAC;
	public String speed;
	public String BReceived;
	public String BSent;
	public String Description;
	public String Name;
	public Int32 idNetworkInterface;

	public NetworkInterfaceData(String data)
	{
		DNS = new List<String>();
		// The boolean result is ignored; on a malformed line the fields stay null and DNS stays
		// empty.
		fromString(data);
	}

	public NetworkInterfaceData()
	{
		DNS = new List<String>();
	}

	public override string ToString()
	{
		const String delimiter = "|";

		return IP + delimiter + networkMask + delimiter + gateway + delimiter +
				getDNSString() + delimiter + MAC + delimiter + speed + delimiter +
				BReceived + delimiter + BSent + delimiter + Description + delimiter +
				Name;
	}

	public String ToStringCRC()
	{
		const String delimiter = "|";

		return IP + delimiter + networkMask + delimiter + gateway + delimiter +
				getDNSString() + delimiter + MAC + delimiter + speed + delimiter +
				Description + delimiter +
				Name;
	}

	public bool fromString(String @string)
	{
		const String delimiter = "|";
		String[] strings = @string.Split(delimiter.ToCharArray());
		// Exactly ten parts are required, matching ToString's layout. Any other count, including a
		// description or name that contains '|', leaves the object unchanged and returns false.
		if (strings.Length == 10)
		{
			this.IP = strings[0];
			this.networkMask = strings[1];
			this.gateway = strings[2];
			this.DNS = new List<String>();
			// An empty DNS field yields one empty entry rather than an empty list.
			String[] dnss = strings[3].Split(';');
			for (int i = 0; i < dnss.Length; i++)
			{
				DNS.Add(dnss[i]);
			}
			this.MAC = strings[4];
			this.speed = strings[5];
			this.BReceived = strings[6];
			this.BSent = strings[7];

			this.Description = strings[8];
			this.Name = strings[9];

			this.idNetworkInterface = -1;
			return true;
		}
		return false;
	}

	protected String getDNSString()
	{
		StringBuilder stringB = new StringBuilder();

		foreach (String dns in DNS)
		{
			stringB.Append(dns);
			stringB.Append(";");
		}

		if (stringB.Length > 4)
			stringB.Length--;
		return stringB.ToString();
	}
}
