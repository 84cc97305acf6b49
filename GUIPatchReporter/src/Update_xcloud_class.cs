using System;
using System.Collections.Generic;

// <summary>
// Sftpe file collection class for patch downloader.
// </summary>

public class Update_xcloud_class
{
    protected _GUIlog log;
    protected Sftp_class sftp;
    protected Config_class config;

    // Crc class to direct crc from write .meta file when uploading patch.
    protected _CRC32 crc;

    protected string coreFolder;
    protected string pluginFolder;

    // Public list of all files found on configured sftpe location.
    public List<UpdateFile> files;

    // New instance.
    public Update_xcloud_class()
    {
        log = _GUIlog.getInstance();
        config = Config_class.getInstance();
        // Both folders end with '/' because file names are appended directly. setVesselBoxFolders
        // switches to the shorter paths.
        this.coreFolder = "/KeepUp Monitor/Monitor Vessels/setup/";
        this.pluginFolder = "/KeepUp Monitor/Monitor Vessels/setup/plugins/";
        files = new List<UpdateFile>();
        crc = new _CRC32();
        // Created by connect. remove and download need a connect first.
        sftp = null;
    }

    // Delete file and meta, remote.
    public bool remove(UpdateFile uFile)
    {
        if (uFile is null)
            return false;
        string path;
        // Any type containing "core", including "unknown core", uses the core folder.
        if (uFile.type.Contains("core"))
            path = this.coreFolder;
        else
            path = this.pluginFolder;
        if (!this.sftp.remove(path + uFile.fileName))
        {
            string e = "Error deleting: " + path + uFile.fileName;
            this.log.write(e, LogType.Error, false);
            return false;
        }
        else if (!(uFile.unknown == true || this.sftp.remove(path + uFile.metaFileName)))
        {
            string e = "Error deleting meta: " + path + uFile.metaFileName;
            this.log.write(e, LogType.Error, false);
            return false;
        }
        return true;
    }


    // <summary>
    // Gets file list from the configured Sftp location.
    // Files without a corresponding meta file are listed as unknown.
    // </summary>
    public bool loadFiles()
    {
        List<Entries> coreSftpFiles, pluginSftpFiles;
        if (!this.connect())
            return false;
        // Cleared only after connecting, so a failed connect keeps the previous list.
        files.Clear();
        this.log.write("get core files..", LogType.Info);
        coreSftpFiles = getFiles(this.coreFolder);
        this.log.write("get plugin files..", LogType.Info);
        pluginSftpFiles = getFiles(this.pluginFolder);
        // Core is processed before plugins, and a core failure returns before plugins are added.
        if (this.loadMeta(coreSftpFiles, true) == false)
        {
            this.log.write("Error decoding coreFiles", LogType.Error, false);
            return false;
        }
        else if (this.loadMeta(pluginSftpFiles, false) == false)
        {
            this.log.write("Error decoding pluginFiles", LogType.Error, false);
            return false;
        }
        // An empty remote listing reports false even though the load itself worked.
        return files.Count > 0;
    }

    // Fetch all files in Sftp-connected xcloud directory.
    protected List<Entries> getFiles(string path)
    {
        List<Chilkat.SFtpFile> f = this.sftp.getEntries(path);
        Entries e;
        List<Entries> @out = new List<Entries>();
        foreach (var file in f)
        {
            // Directories and other non-regular entries are skipped.
            if (file.IsRegular)
            {
                e = new Entries();
                e.name = file.Filename;
                e.size = file.Size64;
                e.isMetaFound = false;
                @out.Add(e);
            }
        }
        return @out;
    }


    /// <summary>
    /// Process Sftp file list to a collection of updateFiles.
    /// </summary>
    /// <param name="sftpFiles">List of sFtp file names and sizes from connected Sftp/</param>
    /// <param name="coreFiles">Is the files core/system files or installed patches.</param>
    protected bool loadMeta(List<Entries> sftpFiles, bool coreFiles)
    {
        UpdateFile uFile;
        // Runs three passes in order. The first builds entries from .meta names. The second
        // confirms data files matching those names and takes their size. The third adds everything
        // unmatched as unknown.
        foreach (var e in sftpFiles)
        {
            if (e.name.ToLower().EndsWith(".meta"))
            {
                uFile = new UpdateFile();
                // One unparsable meta name fails the whole load and leaves files partly filled.
                if (!uFile.decodeMeta(e.name, coreFiles))
                    return false;
                files.Add(uFile);
            }
        }
        foreach (var e in sftpFiles)
        {
            if (e.name.ToLower().EndsWith(".meta"))
            {
                e.isMetaFound = true;
            }
            else
            {
                var name = e.name.ToLower();
                // Searches every entry in files, including core entries during the plugin pass.
                UpdateFile u = getUpdateFile(name);

                if (u != null)
                {
                    u.confirmed = true;
                    u.size = e.size;
                    e.isMetaFound = true;
                }
            }
        }
        foreach (var e in sftpFiles)
        {
            if (e.isMetaFound == false)
            {
                uFile = new UpdateFile();
                uFile.fileName = e.name;
                uFile.name = e.name;
                uFile.size = e.size;
                uFile.version = new _Version();
                uFile.unknown = true;
                if (coreFiles)
                    uFile.type = "unknown core";
                else
                    uFile.type = "unknown plugin";
                files.Add(uFile);
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first entry whose name matches case-insensitively. The argument must already be
    /// lowercase.
    /// </summary>
    protected UpdateFile getUpdateFile(string name)
    {
        foreach (var item in files)
        {
            if (item.name.ToLowerInvariant() == name)
            {
                return item;
            }
        }
        return null;
    }


    public class Entries
    {
        public string name;
        public long size;
        public bool isMetaFound;
    }

    // <summary>
    // Connect to Sftp using cloud installer user and password from config.
    // </summary>
    protected bool connect()
    {
        // Credentials are set once. Later calls reuse the instance and run connect again, even
        // when already connected.
        if (sftp is null)
        {
            sftp = new Sftp_class();
            var c = config;
            sftp.setAuth(c.User_installer_cloud, c.Password_installer_cloud, c.XcloudHost, c.XcloudPort);
        }
        if (!sftp.connect())
        {
            var c = System.Drawing.Color.Red;
            this.log.write("Error connecting using sftp.", c);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Will upload native patch file,.
    /// </summary>
    /// <param name="uFile"></param>
    public bool upload(UpdateFile uFile)
    {
        if (!connect())
        {
            return false;
        }

        // The local file must exist, or FileInfo.Length throws.
        uFile.size = new System.IO.FileInfo(uFile.fileName).Length;
        string fileName = System.IO.Path.GetFileName(uFile.fileName);
        // Must match the decodeMeta pattern, e.g. "Foo.zip" as plugin 1.2 gives
        // "Foo.zip.plugin.1.2.meta".
        string meta = fileName + "." + uFile.type + "." + uFile.version + ".meta";

        // Only the exact type "plugin" goes to pluginFolder. Every other type goes to coreFolder.
        if (uFile.type.Equals("plugin"))
        {
            meta = pluginFolder + meta;
            fileName = pluginFolder + fileName;
        }
        else
        {
            meta = coreFolder + meta;
            fileName = coreFolder + fileName;
        }


        // An existing remote patch is never overwritten.
        if (sftp.fileExists(fileName))
        {
            log.write("Error sftp file already exists!", LogType.Error, false);
            return false;
        }
        string str;
        // The int cast prints lowercase hex without zero padding, e.g. CRC 0x00001A2B gives
        // "CRC=0x1a2b".
        var crc = (int)this.crc.GetFileCrc32(uFile.fileName);
        var meta_ = "Size=" + uFile.size + "\r\nCRC=0x" + Convert.ToString(crc, 16);
        // The meta goes up first. If the data upload then fails, the meta is removed so it is not
        // listed without its file.
        if (!sftp.writeFile(meta_, meta))
        {
            str = "Error uploading meta: " + meta;
            log.write(str, LogType.Error, false);
            return false;
        }
        if (!sftp.uploadFile(uFile.fileName, fileName))
        {
            log.write("Uploading : " + fileName + " failed, removing meta", LogType.Error);
            sftp.remove(meta);
            return false;
        }
        return true;
    }

    public void setVesselBoxFolders()
    {
        this.coreFolder = "/KeepUp Monitor/setup/";
        this.pluginFolder = "/KeepUp Monitor/setup/plugins/";
    }

    /// <summary>
    /// Marks all files in the local collection for which the matching web file has a newer version.
    /// </summary>
    /// <param name="webFiles"></param>
    /// <returns>True when no web file is newer than its local counterpart.</returns>
    public bool compareWebFiles(List<UpdateFile> webFiles)
    {
        _Version v1, v2;
        bool allSynced = true;
        foreach (var f in files)
        {
            foreach (var web_item in webFiles)
            {
                // The first matching web entry decides, and later entries with the same name are
                // ignored.
                if (f.compare(web_item))
                {
                    v2 = web_item.version;
                    v1 = f.version;
                    // Equal versions leave the file unmarked. isComparedNewer is never cleared
                    // here, so marks persist until files is reloaded.
                    if (v2 > v1)
                    {
                        f.isComparedNewer = true;
                        allSynced = false;
                    }
                    break;
                }
            }
        }
        return allSynced;
    }

    /// <summary>
    /// Download patch from sftp
    /// </summary>
    /// <param name="uFile">File to fetch, from the core or plugin folder by its type.</param>
    /// <param name="destinationFile">Local target path.</param>
    public bool download(UpdateFile uFile, string destinationFile)
    {
        if (uFile is null)
        {
            this.log.write("Error missing inupt uFile..", LogType.Error, false);
            return false;
        }
        string path;
        // Same folder rule as remove, so any type containing "core" reads from coreFolder.
        if (uFile.type.Contains("core"))
            path = this.coreFolder + uFile.fileName;
        else
            path = this.pluginFolder + uFile.fileName;

        return this.sftp.download(path, destinationFile);
    }
}
