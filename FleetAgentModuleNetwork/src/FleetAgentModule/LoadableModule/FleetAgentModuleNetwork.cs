/*
 * Collects details of every up, non-loopback interface that has an IPv4 address. run stores a
 * readable listing in data and hashes a subset of it with SHA-256. It compares that hash with the
 * one in the registry. When the hash differs or force is set, run writes the new hash back and
 * sets triggerMail. The result is FAILURE when no interface qualifies or the write fails, SUCCESS
 * after a successful write, and NO_NEW_DATA otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace FleetAgentModule
{
	namespace LoadableModule
	{
		public class FleetAgentModuleNetwork : AFleetAgentModule
		{

			public FleetAgentModuleNetwork()
			{
				metadata.APIVersion = 1;
				metadata.name = this.GetType().Name;
				alwaysInclude = true;
			}


			public override ExecutionResult run(bool force)
			{
				if (logging != null)
				{
					logging(metadata.ToString() + " started.");
				}
				// Reset on each run so a true value from a previous run does not carry over.
				triggerMail = false;

				List<NetworkInterfaceData> nicList = this.getNetworkInterfaceData();

				if (nicList.Count == 0)
				{
					// Returning here leaves data with whatever an earlier run stored.
					return ExecutionResult.FAILURE;
				}

				StringBuilder builder = new StringBuilder();
				StringBuilder hashBuilder = new StringBuilder();

				foreach (NetworkInterfaceData nic in nicList)
				{
					builder.Append("Net=").AppendLine(nic.ToString());
					// TAP adapters and adapters whose name or description mentions wireless or
					// Wi-Fi stay in the listing but are left out of the hash, so changes on them
					// do not count. The TAP checks are case-sensitive; the wireless and Wi-Fi
					// checks compare lowercase text. ToStringCRC also omits the byte counters,
					// which change on every run.
					if (!nic.Description.Contains("TAP-Windows") && !nic.Description.Contains("TAP-Win32") &&
						!nic.Description.ToLower().Contains("wireless") && !nic.Name.ToLower().Contains("wireless") &&
						!nic.Name.ToLower().Contains("wi-fi") && !nic.Description.ToLower().Contains("wi-fi")
						)
					{
						hashBuilder.Append(nic.ToStringCRC());
					}
				}

				data = builder.ToString();

				String localStringData = hashBuilder.ToString();

				// If every interface is filtered out, the empty string is hashed, which still
				// gives a fixed value to compare against.
				String newDataHash = StrUtils.ToHexString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(localStringData)));

				// Default outcome when the hash matches and force is false.
				executionResult = ExecutionResult.NO_NEW_DATA;

					// for registry, the data is the same, check anyway
					if (force || checkIfDataChanged(newDataHash))
					{
						// Set before the write, so the flag stays true even when storing the hash
						// fails.
						triggerMail = true;
						//exit with success if write was successful
						bool status = moduleReg.Write(dataHashKey, newDataHash);
						if (status)
						{
							//should not be success if data was not written into config or wherever
							executionResult = ExecutionResult.SUCCESS;
						}
						else
						{
							if (logging != null)
								logging(metadata.name + String.Concat(", Failed to save hash to registry: ", moduleReg.Log));

							executionResult = ExecutionResult.FAILURE;
						}
					}

					return executionResult;
			}

			private List<NetworkInterfaceData> getNetworkInterfaceData()
			{
				List<NetworkInterfaceData> list = new List<NetworkInterfaceData>();
				NetworkInterfaceData interfaceData;
				foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces())
				{
					interfaceData = new NetworkInterfaceData();
					// A fresh object is built for every interface, but only those passing this
					// filter are filled.
					if (i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.OperationalStatus == OperationalStatus.Up)
					{
						interfaceData.MAC = i.GetPhysicalAddress().ToString();
						interfaceData.speed = StrUtils.FormatSpeed(i.Speed);
						interfaceData.Description = i.Description;
						interfaceData.Name = i.Name;

						foreach (UnicastIPAddressInformation addr in i.GetIPProperties().UnicastAddresses)
						{
							// If an interface has several IPv4 addresses, the last one and its
							// mask win; the gateway loop below works the same way.
							if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								interfaceData.IP = addr.Address.ToString();
								interfaceData.networkMask = addr.IPv4Mask.ToString();
							}
						}

						IPAddressCollection dnsAddresses = i.GetIPProperties().DnsAddresses;
						if (dnsAddresses != null)
						{
							foreach (IPAddress dns in dnsAddresses)
							{
								if (dns.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
								{
									// All IPv4 DNS servers are kept, in the order the system
									// reports them.
									interfaceData.DNS.Add(dns.ToString());
								}
							}
						}

						foreach (GatewayIPAddressInformation gw in i.GetIPProperties().GatewayAddresses)
						{
							if (gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								interfaceData.gateway = gw.Address.ToString();
							}
						}

						// only add if the intervace has an IP (for v4)
						if (!String.IsNullOrEmpty(interfaceData.IP))
						{
							// Only reached for interfaces with an IPv4 address; interfaces without
							// one are dropped after their other fields were filled.
							interfaceData.BSent = StrUtils.FormatByteCount(i.GetIPv4Statistics().BytesSent);
							interfaceData.BReceived = StrUtils.FormatByteCount(i.GetIPv4Statistics().BytesReceived);

							list.Add(interfaceData);
						}
					}
				}
				return list;
			}
		}
	}
}
