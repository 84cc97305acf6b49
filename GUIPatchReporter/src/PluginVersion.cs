/*
 * Describes one component for version comparison, filled from one of four sources: a local file, a
 * file whose extension is checked first, a pipe-separated web line, or an UpdateFile. Each source
 * sets compareName and version, and the non-local ones also set type or url. report then turns
 * name and version into a Plugin= line.
 */
using System;
using System.IO;

public class PluginVersion
{

    public enum TypeClass
    {
        plugin = 2,
        core = 1,
        unknown = 0
    }

    public string file;
    public _Version version;
    public string compareName;
    public string url;
    public bool needUpdate;
    public bool alreadyExists;
    public bool isSkyFile;
    public long size;
    public System.ValueType date;
    public PluginVersion.TypeClass type;
    public UpdateFile uFile;

    public PluginVersion()
    {
        version = new _Version();
        needUpdate = false;
        alreadyExists = false;
        isSkyFile = false;
        size = 0L;
        date = null;
    }


    public bool addFile(string file)
    {
        version.getFileVersion(file);
        this.file = file;
        string fileName = System.IO.Path.GetFileName(file);
        this.compareName = fileName;
        // Drops the last four characters, so 'Tool.dll' becomes 'Tool'; a name shorter than four
        // characters makes Substring throw.
        this.compareName = fileName.Substring(0, fileName.Length - 4);
        // Size and last write time are recorded only when reading the file gave no version.
        if (this.version.isNull)
        {
            FileInfo fileInfo = new FileInfo(file);
            this.size = fileInfo.Length;
            this.date = fileInfo.LastWriteTime;
        }
        return true;
    }

    public bool addSkyFile(string file)
    {
        if (!this.isValidFile(file))
        {
            return false;
        }
        this.isSkyFile = true;
        this.url = file;
        bool added = this.addFile(file);
        // Clears the path addFile just set, so a sky entry keeps its location only in url.
        this.file = "";
        return added;
    }

    public bool addWeb(string line)
    {
        string[] array = line.Split(new char[]
        { '|' });
        // Needs at least type|name|version|url, as in 'plugin|Tool|1.2|u'; any type other than
        // core or plugin is rejected.
        if (array.Length < 4)
        {
            return false;
        }
        if (array[0].Equals("core"))
        {
            this.type = PluginVersion.TypeClass.core;
        }
        else if (array[0].Equals("plugin"))
        {
            this.type = PluginVersion.TypeClass.plugin;
        }
        else
        {
            return false;
        }
        this.compareName = array[1];
        this.version.DecodeString(array[2]);
        this.url = array[3];
        this.file = null;
        bool result = true;
        return result;
    }


    public bool addXcloudFile(UpdateFile uFile)
    {
        if (uFile == null)
        {
            return false;
        }
        if (uFile.type.Equals("core"))
        {
            this.type = PluginVersion.TypeClass.core;
        }
        else if (uFile.type.Equals("plugin"))
        {
            this.type = PluginVersion.TypeClass.plugin;
        }
        else
        {
            return false;
        }
        // Unlike addWeb, the name comes from the UpdateFile's fileName with its last four
        // characters cut.
        this.compareName = uFile.fileName.Substring(0, uFile.fileName.Length - 4);
        this.version = uFile.version;
        this.uFile = uFile;
        return true;
    }

    public string report()
    {
        return "Plugin=" + this.compareName + "|" + this.version;
    }

    protected bool isValidFile(string file)
    {
        // Lower-casing makes the extension check case-insensitive, so 'App.EXE' passes.
        file = file.ToLower();
        if (file.EndsWith(".exe"))
        {
            return true;
        }
        if (file.EndsWith(".dll"))
        {
            return true;
        }
        return file.EndsWith(".exe.config");
    }
}
