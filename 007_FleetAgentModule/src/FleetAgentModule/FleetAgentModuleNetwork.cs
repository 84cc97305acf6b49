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
				triggerMail = false;

				List<NetworkInterfaceData> nicList = this.getNetworkInterfaceData();

				if (nicList.Count == 0)
				{
					return ExecutionResult.FAILURE;
				}

				StringBuilder builder = new StringBuilder();
				StringBuilder hashBuilder = new StringBuilder();

				foreach (NetworkInterfaceData nic in nicList)
				{
					builder.Append("Net=").AppendLine(nic.ToString());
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

				String newDataHash = StrUtilsCPy.ToHexString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(localStringData)));

				executionResult = ExecutionResult.NO_NEW_DATA;

					// for registry, the data is the same, check anyway
					if (force || checkIfDataChanged(newDataHash))
					{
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
				NetworkInterfaceData data;
				foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces())
				{
					data = new NetworkInterfaceData();
					if (i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.OperationalStatus == OperationalStatus.Up)
					{
						data.MAC = i.GetPhysicalAddress().ToString();
						data.speed = StrUtilsCPy.FormatSpeed(i.Speed);
						data.Description = i.Description;
						data.Name = i.Name;

						foreach (UnicastIPAddressInformation addr in i.GetIPProperties().UnicastAddresses)
						{
							if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								data.IP = addr.Address.ToString();
								data.networkMask = addr.IPv4Mask.ToString();
							}
						}

						IPAddressCollection dnsAddresses = i.GetIPProperties().DnsAddresses;
						if (dnsAddresses != null)
						{
							foreach (IPAddress dns in dnsAddresses)
							{
								if (dns.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
								{
									data.DNS.Add(dns.ToString());
								}
							}
						}

						foreach (GatewayIPAddressInformation gw in i.GetIPProperties().GatewayAddresses)
						{
							if (gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								data.gateway = gw.Address.ToString();
							}
						}

						// only add if the intervace has an IP (for v4)
						if (!String.IsNullOrEmpty(data.IP))
						{
							data.BSent = StrUtilsCPy.FormatByteCount(i.GetIPv4Statistics().BytesSent);
							data.BReceived = StrUtilsCPy.FormatByteCount(i.GetIPv4Statistics().BytesReceived);

							list.Add(data);
						}
					}
				}
				return list;
			}
		}
	}
}
