/////////////////////////
/// Class to handle a email que, 
/// and make sure, if isolatable
/// do not store more than maximum
/// mails ever. 
////////////////////////

using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using Microsoft.Win32;


using System.Xml.Xsl;
using System.Xml.XPath;

using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


using System.IO;

using FileManagementLP;
using utils;
using Chilkat;

/// <summary>
/// Files are named mailQ.&lt;n&gt;.eml. Enabled only if the folder exists or could be created;
/// every public call checks that.
/// </summary>
public class mailQ_class
{
    protected _GUIlog log;
    protected _Registry reg;

    // stop class from doing anything
    protected bool enabled;

    public string QueueFolder;

    /// <summary>
    /// Maximum number of files in Queue Folder
    /// </summary>
    public int maxQueueLength;

    public mailQ_class(string QueueFolder)
    {
        this.log = _GUIlog.getInstance();
        
        _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Elvizo\\PatchReporter");
        this.reg = reg;

        this.QueueFolder = QueueFolder;
        this.maxQueueLength = reg.ReadW("MaxEmailQueueLength", 50);

        this.enabled = false;

        if (QueueFolder.Length > 0)
        {
            try
            {


                if (FileManagement.create_path(QueueFolder, false))
                {
                    this.enabled = true;
                }
                else
                {
                    log.write("Error mailQ_class() disabled, can't create queue folder: " 
                        + QueueFolder, LogType.Error);
                }
            }
            catch (Exception exp)
            {
                 String s = "Error in mailQ_class() using : " + QueueFolder +
                            ", For email queue, exception: " + exp.Message;
                 log.write(s, LogType.Error, false); // Write to log!
            }
        }
    }

    protected mailQ_class(){ }
        
    public int getCount()
    {
        if (!this.enabled)
        {
            this.log.write("Error getCount() mailQ not enabled.", LogType.Error,false);
            return 0;
        }

        List<String> dirs = getFiles();

        return dirs.Count;

    }

    public bool getEnabled() { return this.enabled; }
    

    /// <summary>
    /// Store an Email Object to the Queue using email.SaveEml() to serialize the object
    /// The max number of files, mailQ.<number>.eml, is reflected in the maxQueueLength
    /// Extablishes a safety mechanism for max file count for the email Queue folder
    /// </summary>
    public bool store(Chilkat.Email email)
    {

        string fileNameOut = null;

        
        this.log.write("Exporting email to Queue system folders. : " + QueueFolder);
        
        if (!this.enabled)
        {
            
            this.log.write("Error store() mailQ not enabled.", LogType.Error, false);
            return false;
        }
        


        if (!Directory.Exists(QueueFolder))
        {
                this.log.write("Error opening Queue folder.", LogType.Error, false);
                return false;
            
        }


        // find a file name (mailQ.<number>.eml) 
        // that is not in queue folder

        int next;
        


        // Leave one less than the cap so the new file brings the count to at most maxQueueLength:
        // with 50, the 49 newest are kept, then one is added.
        int request_mails = maxQueueLength - 1;

        next = 0;
        // make sure there is room for new file
        if (!this.deleteOldestFiles(request_mails))
            return false;

        _FileItem fi = FileManagement.GetFilesystemEntries(QueueFolder, isShare(QueueFolder), true);


        // find a new queue file name, it must not exist
        if (0 < maxQueueLength)
        {
            // Tries mailQ.0.eml upward and takes the first name not in the listing, compared
            // case-insensitively.
            do
            {
            fileNameOut = "mailQ." + next + ".eml";

            if (fi.files.Count == 0)
            {
                break; // Folder is empty, no need to search for name, it's not there...
            }
            
            bool found = false;
            foreach (string file in fi.files)
            {
                if (fileNameOut.ToLower().Equals(file.ToLower()))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                break;

            ++next;
                
            } while (next < maxQueueLength);
                
        } // if (0 < maxQueueLength)
        

        // The listing above holds bare names, so the folder is joined on here and in getFiles;
        // deleteOldestFiles passes false and uses the entries as full paths.
        fileNameOut = QueueFolder + "\\" + fileNameOut;

        bool ok = email.SaveEml(fileNameOut);

        if (!ok)
        {
            this.log.errorWrite("Error: " + email.LastErrorText
                + ", when saving eml file : " + fileNameOut);
        }


        return ok;

        

    }

    /// <summary>
    /// Fetch all email objects in Email Queue System Folder
    /// List is sorted oldest first.
    /// </summary>
    public List<String> getFiles() 
    {   
        // Returns full paths. Sort compares the path text, so mailQ.10.eml comes before
        // mailQ.2.eml.
        List<String> obOut = new List<String>(0);

        if (!this.enabled)
        {
            this.log.write("Error getFiles() mailQ not enabled.", LogType.Error);
            return obOut;
        }

        _FileItem fi = FileManagement.GetFilesystemEntries(QueueFolder, false, true);
        String FilePath;
        foreach (String file in fi.files)
        {
            if (file.ToLower().StartsWith("mailq") && file.ToLower().EndsWith(".eml") )
            {
                FilePath = QueueFolder + "\\" + file;
                obOut.Add(FilePath);
            }
        }

        obOut.Sort();

        return obOut;
    }

    /// <summary>
    /// loadFile - From the Queue Folder, load serialized mail file
    /// Return Null if there is Zero bytes in file, Be safe...
    /// </summary>
    public Chilkat.Email loadFile(String file)
    {
        String sMess;

        try
        {

            if (!File.Exists(file))
                return null;

            // A zero-byte file is deleted and null returned, the same result as a missing file.
            if ( FileManagement.GetFileSize(file)== 0)
            {
                FileManagement.deleteFile(file);

                return null;
            }

            Chilkat.Email email = new Chilkat.Email();
            // On a failed load the file is kept and null returned.
            if (!email.LoadEml(file))
                return null;

            return email;
        }
        catch (Exception exp)
        {
            sMess = "Error eml loadFile() : " + exp.ToString();
            this.log.write(sMess, LogType.Error, false); // Write to log!
            
        }

        return null;

    }

    /// <summary>
    /// Remove an email file
    /// </summary>
    public bool removeFile(String file)
    {
        // True when the file is already gone, so removing twice is not an error.
        if (File.Exists(file))
        {
            File.Delete(file);
            return !File.Exists(file);
        }

        return true;
    }


    

    
    

    
    /// <summary>
    /// Delete oldest files to keep 0-MaxFiles-Left only
    /// Clean-up the Queue folder
    /// </summary>
    protected bool deleteOldestFiles(int leaveMaxFiles)
    {
        int i;
        List<_FileInfoEx> fList;
        _FileInfoEx fileItem;

        List<String> files;

        try
        {
            fList = new List<_FileInfoEx>();

            // Fetch files in Queue folder
            // In mailQueueFolder


            
            _FileItem fi = FileManagement.GetFilesystemEntries(QueueFolder, false, false);

            // The "mailq" prefix is checked on the file name, ".eml" on the full path.
            files = fi.files.FindAll(file => Path.GetFileName(file).ToLower().StartsWith("mailq") && file.ToLower().EndsWith(".eml"));

            if (files.Count <= leaveMaxFiles)
            {
                return true;
            }

            foreach (String file in files)
            {
                fileItem = new _FileInfoEx(File.GetCreationTime(file));
                fileItem.fileName = file;
                fList.Add(fileItem);

            }
            // The loop below deletes from the front, so this order must put the oldest creation
            // time first.
            fList.Sort();


            int leRemove = fList.Count - leaveMaxFiles;

            for (i = 0; i < leRemove; ++i)
            {

                FileManagement.deleteFile(fList[i].fileName);
            }

        }
        catch (Exception exp)
        {
            this.log.write("Error cleaning mail queue folders: " + exp.Message);
            return false;
        }

        return true;
        
    }

    protected bool isShare(String path)
    {           
        // UNC paths start with two backslashes.
        return path.StartsWith("\\\\");
    }
}
