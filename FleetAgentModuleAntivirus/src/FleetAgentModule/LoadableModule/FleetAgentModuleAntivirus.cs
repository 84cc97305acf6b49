/*
 * Collects the antivirus products registered in the WMI security center namespaces, refines their
 * update times from product-specific sources, and turns them into a line-based report stored in
 * data. run drives the sequence. getStatus fills antivirusPrograms, then updateDefender and
 * updateSophos overwrite time for matching entries. decodeState then sets report flags and parses
 * the remaining timestamps, and buildReport filters entries by those flags. A SHA-256 hash of the
 * final report decides whether run returns SUCCESS or NO_NEW_DATA.
 */
using FleetAgentCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Security.Cryptography;

namespace FleetAgentModule.LoadableModule {
	public class FleetAgentModuleAntivirus : AFleetAgentModule {

		protected WmiQuery wmi;
		protected List<avModel> antivirusPrograms;
		protected _GUIlog log;
		/// <summary>
		/// Set by decodeState: it stays true when no product has a nonzero middle hex pair in
		/// productState, and then buildReport lists every product instead of only the flagged ones.
		/// </summary>
		protected bool reportAll = false;
		protected Sophos_class sophos;

		public FleetAgentModuleAntivirus() {
			FleetAgentModuleMetaData tmp = new FleetAgentModuleMetaData();
			this.metadata = tmp;
			tmp.APIVersion = 1;
			metadata.name = this.GetType().Name;
			wmi = new WmiQuery();
			wmi.defaultNamespace = "\\\\localhost\\root\\SecurityCenter2";
			log = _GUIlog.getInstance();
			alwaysInclude = true;
		}

		public override ExecutionResult run(bool force) {
			if (logging != null) {
				logging(metadata.ToString() + " started.");
			}

			// Rebuilt and probed on each run, so isDetected and the extra report reflect the
			// current disk and registry state.
			sophos = new Sophos_class();
			sophos.getVersions();


			moduleReg.subKey = @"SOFTWARE\Elvizo\PatchReporter";
			moduleReg.ReadW("monitorVessel", 0);
			moduleReg.ReadW("disableGenAvTrigger", 0);
			moduleReg.reset();


			antivirusPrograms = new List<avModel>();
			bool OK;

			// The second namespace is tried only when the first yields no instances.
			OK = getStatus("SecurityCenter");
			if (!OK) {
				OK = getStatus("SecurityCenter2");
			}

			if (OK) {
				// The update steps must run before decodeState: they clear timestamp, so
				// decodeState keeps the time they set instead of parsing the WMI value over it.
				updateDefender();
				updateSophos();

				decodeState();
				data = buildReport();
			} else {
				log.write("Error no antivirus software detected", LogType.Error);
				data = "";
			}


			if (sophos.isDetected) {
				// A newline separator is added only when the antivirus report already has content.
				if (data.Length > 4) {
					data += "\n";
				}
				data += sophos.report();
			}



			SHA256 SHA256Hash = new SHA256Managed();
			string hash = Utilities.HashBytesToString(SHA256Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(data)));
			this.executionResult = ExecutionResult.NO_NEW_DATA;

			// force skips the change check. A failed hash write turns the run into FAILURE and
			// logs the registry log text.
			if (force || this.checkIfDataChanged(hash, 2)) {
				if (this.writeHashToRegistry(hash, 0)) {
					this.executionResult = ExecutionResult.SUCCESS;
				} else {
					if (logging != null) {
						logging(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log);
					}
					this.executionResult = ExecutionResult.FAILURE;
				}
			}
			return this.executionResult;
		}

		protected bool getStatus(string nameSpace) {
			string[] result = null;
			// wmi.query returns one flat array holding these six values per instance, in this
			// order, so the loop reads them by offset. For example, two products give 12 strings,
			// read at i = 0 and i = 6.
			string[] fields = new string[] { "displayName", "instanceGuid", "pathToSignedProductExe", "pathToSignedReportingExe", "productState", "timestamp" };
			wmi.query(@"\\localhost\root\" + nameSpace, @"select * from AntiVirusProduct", fields, ref result, true);
			if (result == null) {
				return false;
			}

			avModel av;
			int step = fields.Length;
			int max = result.Length;
			if (max == 0) {
				return false;
			}
			int i = 0;
			for (i = 0; i < max; i += step) {
				av = new avModel();
				av.displayName = result[i];
				av.instanceGuid = result[i + 1];
				av.pathToSignedProductExe = result[i + 2];
				av.pathToSignedReportingExe = result[i + 3];
				string stateText = result[i + 4];
				uint state = Utilities.str2uint(stateText, 0);
				av.productState = state;
				av.timestamp = result[i + 5];
				antivirusPrograms.Add(av);
			}
			return antivirusPrograms.Count > 0;
		}


		protected bool decodeState() {
			reportAll = true;
			foreach (avModel av in antivirusPrograms) {
				try {
					uint act = av.productState;
					// Worked example: productState 397568 is "061100", and its middle pair "11" is
					// not "00", so the entry is flagged and reportAll turns false. A value above
					// 0xFFFFFF gives more than six digits and is logged as a decoding error and
					// flagged.
					string actHex = act.ToString("X6");
					if (actHex.Length != 6) {
						log.write("Error decoding productState: " + av.productState, LogType.Error);
						av.report = true;
					} else if (!actHex.Substring(2, 2).Equals("00")) {
						av.report = true;
						reportAll = false;
					}
					string tm = av.timestamp;
					// Entries handled by updateDefender or updateSophos have a null timestamp
					// here, so their time is left alone.
					if (tm != null) {
						var t = DateTime.Parse(tm);
						av.time = t;
					}


				} catch (Exception ex) {
					log.write("Error decoding av status: " + ex.Message, LogType.Error);
					av.report = true;
				}
			}
			return false;
		}

		protected bool updateDefender() {
			string[] result = null;
			reportAll = true;
			foreach (avModel av in antivirusPrograms) {
				try {

					if (av.displayName.Equals("Windows Defender")) {
						string nspace = @"\\localhost\root\microsoft\windows\defender";
						string[] fields = new string[] { "NISEnabled", "NISSignatureLastUpdated", "NISSignatureVersion" };
						wmi.query(nspace, "select * from MSFT_MpComputerStatus", fields, ref result, true);
						// Three values means exactly one status instance; index 1 is the signature
						// update time.
						if (result.Length == 3) {
							DateTime tm = Utilities.getDateFromString(result[1]);
							av.time = tm;
							av.timestamp = null;
						}

					}
				} catch (Exception ex) {
					log.write("Error: updateDefender() ex: " + ex.Message, LogType.Error);
					av.report = true;
				}
			}
			return false;
		}
		protected bool updateSophos() {
			if (!sophos.isDetected) {
				return false;
			}

			foreach (avModel av in antivirusPrograms) {

				try {
					if (av.displayName.Contains("Sophos Anti-Virus")) {
						av.time = sophos.lastUpdateDate;
						av.timestamp = null;
						// Only the first matching entry is updated.
						return true;
					}
				} catch (Exception ex) {
					log.write("Error: updateDefender() ex: " + ex.Message, LogType.Error);
					av.report = true;
				}
			}
			return false;
		}
		protected string buildReport() {
			StringBuilder sb = new StringBuilder();
			int i;
			foreach(avModel av in antivirusPrograms) {
				if (reportAll || av.report) {
					sb.Append("Gen::AvClient=");
					sb.Append(av.ToString());
					sb.Append("\n");
				}
			}
			// Drops the trailing newline after the last entry; any single entry already exceeds 15
			// characters.
			if (sb.Length > 15) {
				i = sb.Length - 1;
				sb.Length = i;
			}
			return sb.ToString();
		}

	}
}
