/*
 * Describes an update package, decoded either from a zip name like type-name-version.zip or from a
 * meta name like name.type.version.meta. getZipName rebuilds the zip form from type, name and
 * version. compare matches this entry against another by type and by name.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

public class UpdateFile
{
    public string fileName;
    public string type;
    public string name;
    public _Version version;
    public long size;
    public int idServerPluginName;
    public bool confirmed;
    public bool unknown;
    public string metaFileName;
    public bool isComparedNewer;

    public UpdateFile()
    {

        idServerPluginName = -1;
        unknown = false;
        size = -1;
        metaFileName = "";
        isComparedNewer = false;
    }

    public bool decodeZipFile(string fileName)
    {



        this.fileName = fileName;
        // The size is read before the name is parsed, so a missing file throws even if its name
        // would parse.
        size = new FileInfo(fileName).Length;

        fileName = System.IO.Path.GetFileName(fileName);
        string[] array = fileName.Split(new char[]
        { '-' });
        // Only the first three dash-separated parts are used: 'plugin-Tool-1.2.zip' gives type
        // plugin, name Tool, version 1.2.
        if (array.Length >= 3)
        {
            type = array[0];
            name = array[1];
            version = new _Version(array[2].Replace(".zip", ""));
            return true;
        }
        return false;

    }

    public bool decodeMeta(string fileName, bool isCore)
    {
        metaFileName = fileName;

        confirmed = false;
        if (isCore)
        {
            type = "core";
        }
        else
        {
            type = "plugin";
        }

        // Replace removes every '.meta' in the string, not only a trailing one.
        fileName = fileName.Replace(".meta", "");

        string bez = ".";

        int bezP = fileName.IndexOf(bez + type + bez);

        if (bezP < 0)
        {
            return false;
        }

        string pName = fileName.Substring(0, bezP);

        this.fileName = pName;
        this.name = pName;

        // For 'Tool.core.1.2', bezP is 4, and the version starts at 4 + (4 + 1) + 1 = 10, giving
        // '1.2'.
        string a = fileName.Substring(bezP + ((type.Length + bez.Length) + 1));

        version = new _Version(a);

        return true;
    }
    public string getZipName()
    {
         StringBuilder ret = new StringBuilder();
        ret.Append(type);
        ret.Append("-");
        ret.Append(name);
        ret.Append("-");
        ret.Append(version.ToString());
        ret.Append(".zip");
        return ret.ToString();
    }

    public bool compare(UpdateFile otherFile)
    {

        // This fileName loses its last four characters ('Tool.zip' becomes 'Tool'), and both type
        // and the other entry's name must match exactly.
        if (type.Equals(otherFile.type) && fileName.Substring(0, fileName.Length - 4).Equals(otherFile.name))
        {

            return true;

        }
        return false;
    }

    public override string ToString()
    {
        string bez = " - ";
        return type + bez + name + bez + version;



    }

}
