using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

public class Issue7TransferTests : IClassFixture<SftpServer>
{
    readonly SftpServer server;
    readonly string plugins;

    public Issue7TransferTests(SftpServer server)
    {
        TestEnv.Reset();
        this.server = server;
        // The class fixture keeps one server for all tests, so both remote folders are emptied
        // before each test.
        plugins = Path.Combine(server.Chroot, "KeepUp Monitor/Monitor Vessels/setup/plugins");
        foreach (string file in Directory.GetFiles(plugins))
            File.Delete(file);
        foreach (string file in Directory.GetFiles(Path.Combine(server.Chroot, "upload")))
            File.Delete(file);
    }

    Sftp_class connected(string password)
    {
        Sftp_class sftp = new Sftp_class();
        sftp.setAuth(SftpServer.User, password, "127.0.0.1", server.Port);
        return sftp;
    }

    [Fact]
    public void SftpWritesListsDownloadsAndRemovesFiles()
    {
        _GUIlog.getInstance().startDump();
        Sftp_class sftp = connected(SftpServer.Password);
        // setAuth logs this notice before any connection is made.
        Assert.Contains("This stand-in holds no Chilkat licence", _GUIlog.getInstance().getLogDump());
        Assert.True(sftp.connect());

        string local = Path.Combine(TestEnv.NewFolder("local"), "c.txt");
        File.WriteAllText(local, "uploaded");
        Assert.True(sftp.writeFile("text file", "/upload/a.txt"));
        Assert.True(sftp.writeFile(new byte[] { 1, 2, 3 }, "/upload/b.bin"));
        Assert.True(sftp.uploadFile(local, "/upload/c.txt"));
        Assert.Equal("uploaded", File.ReadAllText(Path.Combine(server.Chroot, "upload/c.txt")));

        Assert.Equal(new[] { "a.txt", "b.bin", "c.txt" }, sftp.getFiles("/upload").OrderBy(f => f));
        Assert.Contains("upload", sftp.getDirs("/"));
        Assert.Equal(new byte[] { 1, 2, 3 }, sftp.getFile("/upload/b.bin"));
        string downloaded = Path.Combine(TestEnv.NewFolder("local"), "a.txt");
        Assert.True(sftp.download("/upload/a.txt", downloaded));
        Assert.Equal("text file", File.ReadAllText(downloaded));

        // An existing name gets "_1" before the extension. A free name is returned as it is.
        Assert.Equal("/upload/a_1.txt", sftp.getUniqueFileName("/upload/a.txt"));
        Assert.Equal("/upload/d.txt", sftp.getUniqueFileName("/upload/d.txt"));
        Assert.True(sftp.fileExists("/upload/a.txt"));
        Assert.True(sftp.remove("/upload/a.txt"));
        Assert.False(sftp.fileExists("/upload/a.txt"));
        sftp.disconnect();

        // After disconnect, getInstance hands out a new instance, and that instance must be able
        // to connect again.
        Sftp_class single = Sftp_class.getInstance();
        single.disconnect();
        Sftp_class again = Sftp_class.getInstance();
        Assert.NotSame(single, again);
        again.setAuth(SftpServer.User, SftpServer.Password, "127.0.0.1", server.Port);
        Assert.True(again.connect());
        again.disconnect();
    }

    [Fact]
    public void AWrongPasswordFailsWithTheErrorLogged()
    {
        _GUIlog.getInstance().startDump();
        Assert.False(connected("wrong").connect());
        string log = _GUIlog.getInstance().getLogDump();
        Assert.Contains("AuthenticatePw:", log);
        Assert.Contains("Failed.", log);
    }

    static void configureRepository(int port)
    {
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter", "User_installer_cloud", SftpServer.User);
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter", "Password_installer_cloud", SftpServer.Password);
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter", "XcloudHost", "127.0.0.1");
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter", "XcloudPort", port);
        // Drops the cached Config_class so the repository settings written above are the ones
        // read.
        typeof(Config_class).GetField("single", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    static UpdateFile zip(string name)
    {
        string file = Path.Combine(TestEnv.NewFolder("zips"), name);
        File.WriteAllText(file, "123456789");
        UpdateFile update = new UpdateFile();
        // decodeZipFile reads the name and version from the file name, e.g.
        // "plugin-FleetAgentModuleCPU-1.2.3.zip" gives 1.2.3.
        update.decodeZipFile(file);
        return update;
    }

    [Fact]
    public void TheRepositoryUploadsListsComparesDownloadsAndRemovesPlugins()
    {
        configureRepository(server.Port);
        Update_xcloud_class repository = new Update_xcloud_class();
        Assert.True(repository.upload(zip("plugin-FleetAgentModuleCPU-1.2.3.zip")));
        // Each upload is paired with "<name>.plugin.<version>.meta". Size is 9 bytes for
        // "123456789", and 0xcbf43926 is the standard CRC-32 of that string.
        Assert.Equal("Size=9\r\nCRC=0xcbf43926", File.ReadAllText(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip.plugin.1.2.3.meta")));
        Assert.Equal("123456789", File.ReadAllText(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip")));

        File.WriteAllText(Path.Combine(plugins, "FleetAgentModuleRAM.dll"), "ram");
        File.WriteAllText(Path.Combine(plugins, "FleetAgentModuleRAM.dll.plugin.1.2.3.meta"), "Size=3");
        // A file without a meta companion is listed as an unknown plugin rather than skipped.
        File.WriteAllText(Path.Combine(plugins, "readme.txt"), "no meta");
        Assert.True(repository.loadFiles());
        UpdateFile cpu = repository.files.Single(f => f.name == "plugin-FleetAgentModuleCPU-1.2.3.zip");
        Assert.Equal("1.2.3", cpu.version.ToString());
        Assert.True(cpu.confirmed);
        UpdateFile unknown = repository.files.Single(f => f.name == "readme.txt");
        Assert.True(unknown.unknown);
        Assert.Equal("unknown plugin", unknown.type);

        Assert.True(repository.compareWebFiles(new List<UpdateFile> { zip("plugin-FleetAgentModuleRAM-1.2.3.zip") }));
        // A 1.3.0 zip against the stored 1.2.3 meta returns false and flags the stored file
        // isComparedNewer.
        Assert.False(repository.compareWebFiles(new List<UpdateFile> { zip("plugin-FleetAgentModuleRAM-1.3.0.zip") }));
        Assert.True(repository.files.Single(f => f.name == "FleetAgentModuleRAM.dll").isComparedNewer);

        string local = Path.Combine(TestEnv.NewFolder("download"), "cpu.zip");
        Assert.True(repository.download(cpu, local));
        Assert.Equal("123456789", File.ReadAllText(local));
        // Removing a plugin deletes both the zip and its meta.
        Assert.True(repository.remove(cpu));
        Assert.False(File.Exists(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip")));
        Assert.False(File.Exists(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip.plugin.1.2.3.meta")));
    }

    [Fact]
    public void TheRepositoryRefusesAnExistingFile()
    {
        configureRepository(server.Port);
        File.WriteAllText(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip"), "old");
        _GUIlog.getInstance().startDump();
        Assert.False(new Update_xcloud_class().upload(zip("plugin-FleetAgentModuleCPU-1.2.3.zip")));
        Assert.Contains("Error sftp file already exists!", _GUIlog.getInstance().getLogDump());
        Assert.Equal("old", File.ReadAllText(Path.Combine(plugins, "plugin-FleetAgentModuleCPU-1.2.3.zip")));
    }

    static Chilkat.Email mail(string subject) { return new Chilkat.Email { Subject = subject }; }

    [Fact]
    public void TheMailQueueStoresListsLoadsAndRemovesMails()
    {
        mailQ_class queue = new mailQ_class(TestEnv.NewFolder("mailq"));
        Assert.True(queue.store(mail("first")));
        Assert.True(queue.store(mail("second")));
        List<string> files = queue.getFiles();
        // Files are numbered in store order from 0: mailQ.0.eml, mailQ.1.eml.
        Assert.Equal(new[] { "mailQ.0.eml", "mailQ.1.eml" }, files.Select(f => Path.GetFileName(f.Replace('\\', '/'))));
        Assert.Equal("first", queue.loadFile(files[0]).Subject);
        Assert.True(queue.removeFile(files[0]));
        Assert.Equal(1, queue.getCount());

        // An empty .eml cannot load: loadFile returns null and deletes the file.
        File.WriteAllText(files[0], "");
        Assert.Null(queue.loadFile(files[0]));
        Assert.False(File.Exists(files[0]));
    }

    [Fact]
    public void TheMailQueueNeverKeepsMoreThanItsLimit()
    {
        // With the limit at 3, storing five mails keeps only the last three.
        TestEnv.Reg(@"SOFTWARE\Elvizo\PatchReporter", "MaxEmailQueueLength", 3);
        mailQ_class queue = new mailQ_class(TestEnv.NewFolder("mailq"));
        for (int i = 1; i <= 5; i++)
        {
            Assert.True(queue.store(mail("mail " + i)));
            // Spaces the stores apart so the three kept are the last three stored.
            System.Threading.Thread.Sleep(20);
        }
        List<string> files = queue.getFiles();
        Assert.Equal(3, files.Count);
        string[] subjects = files.Select(f => queue.loadFile(f).Subject).ToArray();
        Assert.Equal(new[] { "mail 3", "mail 4", "mail 5" }, subjects.OrderBy(s => s));
    }
}
