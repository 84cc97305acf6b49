using System;
using System.IO;
using ipTools;
using Xunit;

public class Issue10HelperTests
{
    public Issue10HelperTests() { TestEnv.Reset(); }

    [Fact]
    public void PluginVersionTakesFileWebAndRepositoryVersions()
    {
        string folder = TestEnv.NewFolder("pv");
        string dll = Path.Combine(folder, "FleetAgentModuleCPU.dll");
        TestEnv.VersionedFile(dll, "2.3.4.0");
        PluginVersion fromFile = new PluginVersion();
        Assert.True(fromFile.addFile(dll));
        Assert.Equal("Plugin=FleetAgentModuleCPU|2.3.4", fromFile.report());

        string text = Path.Combine(folder, "notes.txt");
        File.WriteAllText(text, "12345");
        PluginVersion unversioned = new PluginVersion();
        // A file without version info is kept by size and write time instead; "12345" is 5 bytes.
        unversioned.addFile(text);
        Assert.Equal(5, unversioned.size);
        Assert.Equal(File.GetLastWriteTime(text), (DateTime)unversioned.date);

        PluginVersion fromWeb = new PluginVersion();
        // Web lines are type|name|version|url.
        Assert.True(fromWeb.addWeb("plugin|FleetAgentModuleRAM|1.2.3|http://updates/ram.zip"));
        Assert.Equal(PluginVersion.TypeClass.plugin, fromWeb.type);
        Assert.Equal("Plugin=FleetAgentModuleRAM|1.2.3", fromWeb.report());

        UpdateFile meta = new UpdateFile();
        // Meta names are name.dll.type.version.meta; the report drops the .dll.
        meta.decodeMeta("FleetAgentModuleRAM.dll.plugin.1.4.0.meta", false);
        PluginVersion fromRepository = new PluginVersion();
        Assert.True(fromRepository.addXcloudFile(meta));
        Assert.Equal("Plugin=FleetAgentModuleRAM|1.4.0", fromRepository.report());
    }

    [Fact]
    public void PluginVersionRefusesOtherTypesAndShortLines()
    {
        // Only the plugin type is taken, a line needs all four fields, and null is refused.
        Assert.False(new PluginVersion().addWeb("driver|x|1.0|url"));
        Assert.False(new PluginVersion().addWeb("plugin|x|1.0"));
        Assert.False(new PluginVersion().addXcloudFile(null));
    }

    [Fact]
    public void UpdateFileDecodesZipAndMetaNames()
    {
        string zip = Path.Combine(TestEnv.NewFolder("uf"), "plugin-FleetAgentModuleRAM-1.2.3.zip");
        File.WriteAllText(zip, "zip");
        UpdateFile fromZip = new UpdateFile();
        // Zip names are type-name-version.zip; size is the file length, 3 bytes here.
        Assert.True(fromZip.decodeZipFile(zip));
        Assert.Equal("plugin", fromZip.type);
        Assert.Equal(3, fromZip.size);
        Assert.Equal("plugin - FleetAgentModuleRAM - 1.2.3", fromZip.ToString());
        Assert.Equal("plugin-FleetAgentModuleRAM-1.2.3.zip", fromZip.getZipName());

        UpdateFile fromMeta = new UpdateFile();
        Assert.True(fromMeta.decodeMeta("FleetAgentModuleRAM.dll.plugin.1.2.3.meta", false));
        Assert.Equal("FleetAgentModuleRAM.dll", fromMeta.name);
        Assert.Equal("1.2.3", fromMeta.version.ToString());
        // A meta name of type core is refused.
        Assert.False(new UpdateFile().decodeMeta("FleetAgentModuleRAM.dll.core.1.2.3.meta", false));

        UpdateFile zipName = new UpdateFile { type = "plugin", name = "FleetAgentModuleRAM" };
        // A file name with .dll matches the name without it, but only when the types are equal.
        Assert.True(new UpdateFile { type = "plugin", fileName = "FleetAgentModuleRAM.dll" }.compare(zipName));
        Assert.False(new UpdateFile { type = "core", fileName = "FleetAgentModuleRAM.dll" }.compare(zipName));
    }

    [Fact]
    public void VersionsParseAndOrder()
    {
        // Parts compare as numbers, so 10 is above 9.
        Assert.True(new _Version("1.2.10") > new _Version("1.2.9"));
        Assert.True(new _Version("2.0.0") > new _Version("1.9.9"));
        Assert.True(new _Version("1,2,3,4") == new _Version("1.2.3"));
        Assert.Equal("1.2.3.4", new _Version("1,2,3,4").text4);
    }

    [Fact]
    public void IdSavesAndLoadsBackThroughTheIniFile()
    {
        string file = Path.Combine(TestEnv.NewFolder("id"), "id.ini");
        ID saved = new ID(file) { id = "42", serial = "SER-001", date = "2026-12-11", data = "x" };
        Assert.True(saved.Save());
        ID loaded = new ID(file);
        Assert.True(loaded.Load());
        Assert.Equal("42", loaded.id);
        Assert.Equal("SER-001", loaded.serial);
        Assert.Equal("2026-12-11", loaded.date);
    }

    [Fact]
    public void IdDoesNotLoadAMissingFileOrAShortSerial()
    {
        string file = Path.Combine(TestEnv.NewFolder("id"), "id.ini");
        Assert.False(new ID(file).Load());
        // A serial as short as S1 makes Load fail.
        new ID(file) { serial = "S1" }.Save();
        Assert.False(new ID(file).Load());
    }

    [Fact]
    public void SmtpCredentialsEncryptThePasswordReversibly()
    {
        SMTPcredentials creds = new SMTPcredentials { user = "ship", password = "s3cret!", port = 587, tls = true };
        // An empty password gives an empty string.
        Assert.Equal("", new SMTPcredentials().getCryptPass());
        string crypt = creds.getCryptPass();
        Assert.NotEqual("s3cret!", crypt);
        Assert.Equal("s3cret!", new _Encrypt("ENCRYPTION_KEY_PLACEHOLDER").StrEncryptedToTxt(crypt));
        SMTPcredentials copy = new SMTPcredentials(creds);
        // The copy gives back the same cipher text as its source.
        Assert.Equal(crypt, copy.getCryptPass());
        Assert.Equal(587, copy.port);
        Assert.True(copy.tls);
    }

    [Fact]
    public void BackupLogLineTakesTheJobFromThePathOrTheDirectJob()
    {
        DateTime start = new DateTime(2026, 12, 10, 22, 0, 0), finish = new DateTime(2026, 12, 10, 23, 30, 0);
        _BackupLog backup = new _BackupLog { file = @"C:\Backup\Logs\Nightly.log", startTime = start, finishTime = finish, status = false };
        // Finish time comes before start time, both in DMTF form, and the job is Nightly, the
        // log's name.
        Assert.Equal("BackupJoblog=Nightly," + System.Management.ManagementDateTimeConverter.ToDmtfDateTime(finish) + ","
            + System.Management.ManagementDateTimeConverter.ToDmtfDateTime(start) + ",False", backup.sendPipe());
        // A direct job replaces the one taken from the path.
        backup.DirectJob = "Weekly";
        Assert.StartsWith("BackupJoblog=Weekly,", backup.sendPipe());
        // A log right under the drive root gives an empty job.
        Assert.StartsWith("BackupJoblog=,", new _BackupLog { file = @"C:\Nightly.log" }.sendPipe());
    }

    [Fact]
    public void FileAccessReadsIniValuesFilesAndPaths()
    {
        string file = Path.Combine(TestEnv.NewFolder("fa"), "settings.ini");
        // The # line is skipped; pass holds '=' in its value and must come back whole.
        File.WriteAllText(file, "#port=1\nport=2\nhost=ship\npass=c2hpcA==\n");
        _file_access access = _file_access.getInstance();
        Assert.Equal("2", access.GetIni("port", file));
        Assert.Equal("", access.GetIni("missing", file));
        Assert.Equal("c2hpcA==", access.GetIni("pass", file));
        Assert.Equal("#port=1\nport=2\nhost=ship\npass=c2hpcA==\n", access.file2string(file));
        // 8 + 7 + 10 + 14 bytes with single \n endings give 39.
        Assert.Equal(39, _file_access.getFileSize(file));
        // Forward slashes become backslashes and the trailing separator is kept.
        Assert.Equal(@"C:\data\", access.getPathFromFile("C:/data/log.txt"));
        Assert.Equal("log.txt", access.StripPath(@"C:\data\log.txt"));
    }

    [Fact]
    public void PingGetsAReplyFromThisMachine()
    {
        _Ping ping = new _Ping();
        Assert.True(ping.execute("127.0.0.1"));
        ping.DisplayReply();
        // Loopback answers with the 32-byte default buffer.
        Assert.StartsWith("Reply from 127.0.0.1: bytes=32", _GUIlog.getInstance().GetLastLogLine);
        Assert.False(ping.execute(""));
        Assert.Equal("Error: ping.execute() can't ping empty hostname.", _GUIlog.getInstance().GetLastLogLine);
    }

    [Fact]
    public void JsonExtractorReadsValuesOfFlatObjectsAndArrays()
    {
        json_extractor json = new json_extractor();
        json.setBuffer("{\"vessel\":\"Nordic Star\",\"imo\":\"9123456\"}");
        Assert.Equal("Nordic Star", json.getValue("vessel"));
        Assert.Equal("", json.getValue("callSign"));
        json.setBuffer("[{\"id\":\"1\"},{\"id\":\"2\"}]");
        // getValues collects the key from each array element in order.
        Assert.Equal(new[] { "1", "2" }, json.getValues("id"));
    }
}
