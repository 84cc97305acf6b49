/*
 * Reports RAM figures and raises a mail only when memory load crosses into or out of a high-load
 * state. run pauses, samples memory, and stores the pipe-delimited figures in data on every call.
 * getMemoryFlip then updates a 0/1 flag in the registry, and run hashes that flag's text with
 * SHA-256. It compares the hash with the stored one, so SUCCESS with triggerMail comes only when
 * forced, on the first run, or when the flag changed; otherwise the result is NO_NEW_DATA.
 */
using FleetAgentModule;
using System;
using System.Text;


namespace FleetAgentModule.LoadableModule
{
    public partial class FleetAgentModuleRAM : AFleetAgentModule
    {
        /// <summary>
        /// The base constructor has already run, so this replaces its metadata with one carrying
        /// the name and API version 1.
        /// </summary>
        public FleetAgentModuleRAM()
        {
            metadata = new FleetAgentModuleMetaData();
            metadata.APIVersion = 1;
            metadata.name = this.GetType().Name;
            this.alwaysInclude = true;
        }

        public override ExecutionResult run(bool force)
        {
            if (logging != null)
            {
                logging(metadata.ToString() + " started.");
            }
            triggerMail = false;

            Module1.Sleep(1000);

            MemoryInfo actualMemory = getMemoryInfo();
            data = "RAM="+actualMemory.ToString();

            this.getMemoryFlip(actualMemory);
            string flip = moduleReg.ReadW("memoryOverflow", 0).ToString();
            // The hash covers only the flag's text, "0" or "1", so changing memory figures alone
            // never trigger a mail.
            string hash = BitConverter.ToString(new System.Security.Cryptography.SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(flip)));

            executionResult = ExecutionResult.NO_NEW_DATA;
            if (force==true || checkIfDataChanged(hash) == true)
            {
                triggerMail = true;
                // The new hash is stored before returning, so the next run compares against this
                // state; a failed write yields FAILURE although triggerMail stays true.
                if (moduleReg.Write(dataHashKey, hash))
                {
                    executionResult = ExecutionResult.SUCCESS;
                }
                else
                {
                    if (logging != null)
                    {
                        logging(metadata.name + ", Failed to save hash to registry: " + moduleReg.Log);
                    }
                    executionResult = ExecutionResult.FAILURE;
                }
            }

            return executionResult;
        }

        /// <summary>
        /// Applies hysteresis to the flag: load above 95 stores 1, below 80 stores 0, and 80 to 95
        /// leaves the stored value alone. For example, readings of 97, 90 and 70 give the flags 1,
        /// 1 and 0, so only the first and last change the hash.
        /// </summary>
        private bool getMemoryFlip(MemoryInfo memoryInfo)
        {
            int overFlip = moduleReg.ReadW("memoryOverflow", 0);
            int flipData = 0;
            if (memoryInfo.loadPercentage > 95)
            {
                flipData = 1;
            }
            else if (memoryInfo.loadPercentage < 80)
            {
                flipData = 0;
            }
            else
            {
                // do nothing
                return false;
            }

            moduleReg.WriteW("memoryOverflow", flipData);
            bool retValue = (overFlip != flipData) ? true : false;
            return retValue;
        }        
    }
}
