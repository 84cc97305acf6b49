/*
 * Summarises the last seven days of the Application event log into error and warning counts per
 * source, and reports whether that summary changed since the previous run. run collects the counts
 * through getEventLogData and writes each one as an "EventLog=source|errors|warnings" line into
 * data. It then hashes the text with SHA-256 and compares the result with the hash the base class
 * keeps in the registry. EventLogData is the record for one source; its ToString and fromString
 * share the pipe-separated format.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Management;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

public class EventLogData
{
   public string source = null;
   public int numErrors = 0;
   public int numWarnings = 0;
   public int idServerEventSource = 0;
   
   /// <summary>
   /// Parses a pipe-separated line; if the line has fewer than three fields, fromString leaves the
   /// default values in place.
   /// </summary>
   public EventLogData(string data) {
      this.fromString(data);
   }
   public EventLogData() {
   }
   
   public override string ToString()
   {
      char sep = '|';
      return this.source + sep + this.numErrors + sep + this.numWarnings;
   }
   
   public bool fromString(string @string)
   {
      // Fields after the third are ignored, and idServerEventSource is reset to 0; for example
      // "App|2|5" gives source App, 2 errors and 5 warnings.
      string[] d = @string.Split('|');
      if (d.Length >= 3)
      {
         this.source = d[0];
         String numErrorString = d[1];
         this.numErrors = Module1.parseIntOrDefault(numErrorString, 0);
         String numWarningString = d[2];
         this.numWarnings = Module1.parseIntOrDefault(numWarningString, 0);
         this.idServerEventSource = 0;
         return true;
      }
      return false;
   }
}

namespace FleetAgentModule.LoadableModule
{
   public class FleetAgentModuleEventLog : AFleetAgentModule
   {
      public FleetAgentModuleEventLog()
      {
         this.metadata.APIVersion = 1;
         // the module name is taken from the class-name to avoid typos and code-redundancy
         // a DLL can have multiple modules, so choosing the filename is insufficient
         this.metadata.name = this.GetType().Name;
         this.alwaysInclude = true;
      }
      
      public override ExecutionResult run(bool force)
      {
         if (logging != null) 
         {
            logging(this.metadata + " started.");
         }
         
         StringBuilder sr = new StringBuilder();
         foreach (EventLogData currentElement in getEventLogData("Application"))
         {
            sr.AppendLine("EventLog=" + currentElement.ToString());
         }
         
         this.data = sr.ToString();
         
         // The hash covers the whole serialised text, so any change in a count, or in the order of
         // the sources, produces a different hash.
         string newHash = Module1.hashToString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(this.data)));
         // NO_NEW_DATA stands unless force is set or the hash differs; only then is the new hash
         // stored, and a failed registry write gives FAILURE and logs the registry's error text.
         this.executionResult = ExecutionResult.NO_NEW_DATA;
         if (force || checkIfDataChanged(newHash))
         {
            // write out the data if requested or if something has changed in the set
            if (moduleReg.Write(dataHashKey, newHash))
            {
               this.executionResult = ExecutionResult.SUCCESS;
            }
            else
            {
               if (this.logging != null)
               {
                  logging(this.metadata.name + ", Failed to save hash to registry: " + this.moduleReg.Log);
               }
               this.executionResult = ExecutionResult.FAILURE;
            }
         }
         
         return this.executionResult;
      }
      
      private List<EventLogData> getEventLogData(string logName)
      {
      
         List<EventLogData> list = new List<EventLogData>();
         DateTime now = DateTime.Now;
          
         using EventLog eventLog = new EventLog(logName);
         // Walks the entries from newest to oldest, so the loop can stop at the first warning or
         // error older than seven days; this relies on the entries being stored in time order.
         for (int i = eventLog.Entries.Count - 1; i >= 0; i--)
         {
            EventLogEntry eve = eventLog.Entries[i];
            // The non-short-circuit | evaluates both comparisons; only warnings and errors are
            // counted, and entries of other types never trigger the seven-day cutoff.
            if (eve.EntryType == EventLogEntryType.Warning | eve.EntryType == EventLogEntryType.Error)
            {
               DateTime dt = eve.TimeGenerated;
               TimeSpan diff = now - dt;
               if (diff.TotalDays > 7)
               {
                  break;
               }
               
               EventLogData e = null;
               // A linear search that matches sources case-insensitively, so "App" and "app" share
               // one record; the list keeps the order in which sources were first seen.
               foreach (EventLogData item in list)
               {
                  if (item.source.Equals(eve.Source, StringComparison.InvariantCultureIgnoreCase))
                  {
                     e = item;
                     break;
                  }
               }
               
               if (e == null)
               {
                  e = new EventLogData();
                  e.source = eve.Source;
                  e.numErrors = 0;
                  e.numWarnings = 0;
                  list.Add(e);
               }
               
               e.numErrors += eve.EntryType == EventLogEntryType.Error ? 1 : 0;
               e.numWarnings += eve.EntryType == EventLogEntryType.Warning ? 1 : 0;
            }
         }
         return list;
      }
   }
}
