using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VallaLia.Helpers;
using VallaLia.Models;
using Xunit;

namespace VallaLia.Tests
{
    public class InstallTests
    {
        private const string Payload = @"{
  ""News"": [ { ""ImageUrl"": ""http://news.test/1.png"", ""Url"": ""http://news.test/1"" } ],
  ""Config"": {
    ""LauncherVersion"": ""1.2.3.4"", ""ClientVersion"": ""5.0.8.3"", ""ClientSource"": 1,
    ""DiscordInviteLink"": ""http://chat.test/invite"",
    ""LoginServers"": [ { ""Name"": ""Main"", ""Host"": ""login.test"", ""Port"": 2593 } ],
    ""Operations"": [ { ""Type"": ""rename"", ""File"": ""old.txt"", ""Value"": ""new.txt"" } ]
  },
  ""Files"": [ { ""Name"": ""ClassicUO\\Data\\settings.json"", ""Hash"": ""900150983cd24fb0d6963f7d28e17f72"", ""Size"": 3 } ]
}";

        public InstallTests()
        {
            TestEnvironment.NewFolder();
            VallaLiaHelper.InitConfig();
        }

        [Fact]
        public void UpdateModelReadsThePayloadAndThrowsWhenUnreachable()
        {
            using (var server = new LocalServer(path => path == "payload.json" ? Encoding.UTF8.GetBytes(Payload) : null))
            {
                DortevelModel.UpdateModel(server.Url + "payload.json");
            }

            var payload = DortevelModel.DortevelPayload;
            Assert.Equal("http://news.test/1.png", Assert.Single(payload.News).ImageUrl);
            Assert.Equal("http://news.test/1", payload.News[0].Url);
            Assert.Equal("1.2.3.4", payload.Config.LauncherVersion);
            Assert.Equal("5.0.8.3", payload.Config.ClientVersion);
            Assert.Equal(1, payload.Config.ClientSource);
            Assert.Equal("http://chat.test/invite", payload.Config.DiscordInviteLink);
            var server0 = Assert.Single(payload.Config.LoginServers);
            Assert.Equal(("Main", "login.test", 2593), (server0.Name, server0.Host, server0.Port));
            var operation = Assert.Single(payload.Config.Operations);
            Assert.Equal(("rename", "old.txt", "new.txt"), (operation.Type, operation.File, operation.Value));
            var file = Assert.Single(payload.Files);
            Assert.Equal("ClassicUO\\Data\\settings.json", file.ToString());
            Assert.Equal(("900150983cd24fb0d6963f7d28e17f72", 3L), (file.Hash, file.Size));

            var closed = new LocalServer(path => null);
            var url = closed.Url + "payload.json";
            closed.Dispose();
            Assert.ThrowsAny<Exception>(() => DortevelModel.UpdateModel(url));
            Assert.Same(payload, DortevelModel.DortevelPayload);
        }

        [Fact]
        public async Task DownloadWritesTheServedFileAndReportsItsSizeOrThrows()
        {
            var content = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            var destination = Path.Combine(TestEnvironment.NewFolder(), "client.zip");
            long reportedSize = -1, reportedDownloaded = -1;

            using (var server = new LocalServer(path => path == "client/client.zip" ? content : null))
            using (var client = new HttpClientHelper(server.Url + "client/client.zip", destination))
            {
                client.ProgressCompleted += (size, downloaded) => (reportedSize, reportedDownloaded) = (size, downloaded);
                await client.StartDownload();

                // A missing file fails the download, so the installer can report it.
                using (var missing = new HttpClientHelper(server.Url + "client/missing.zip", destination + ".missing"))
                    await Assert.ThrowsAsync<HttpRequestException>(() => missing.StartDownload());
            }

            Assert.Equal(content, File.ReadAllBytes(destination));
            Assert.Equal(content.Length, reportedSize);
            Assert.Equal(content.Length, reportedDownloaded);
        }

        [Fact]
        public void InstallStateCountsFilesAndReadsTheClientVersion()
        {
            var install = TestEnvironment.NewFolder();
            VallaLiaHelper.UpdateInstallDir(Path.Combine(install, "missing"));
            Assert.False(VallaLiaHelper.IsInstalled());

            VallaLiaHelper.UpdateInstallDir(install);
            Directory.CreateDirectory(Path.Combine(install, "ClassicUO"));
            for (var i = 0; i < 9; i++)
                File.WriteAllText(Path.Combine(install, "ClassicUO", $"file{i}.mul"), "x");
            Assert.False(VallaLiaHelper.IsInstalled());
            Assert.Equal("0.0.0.0", VallaLiaHelper.GetDortevelVersion());

            File.WriteAllText(Path.Combine(install, "uorversion.txt"), "5.0.8.3");
            Assert.True(VallaLiaHelper.IsInstalled());
            Assert.Equal("5.0.8.3", VallaLiaHelper.GetDortevelVersion());

            File.WriteAllText(Path.Combine(install, "uorversion.txt"), "");
            Assert.Equal("0.0.0.0", VallaLiaHelper.GetDortevelVersion());
        }

        [Fact]
        public void Md5OfAFileAndOfAMissingOne()
        {
            var file = Path.Combine(TestEnvironment.NewFolder(), "abc.txt");
            File.WriteAllText(file, "abc");

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileManagementHelper.GetMd5CheckSum(file));
            Assert.Equal(string.Empty, FileManagementHelper.GetMd5CheckSum(file + ".missing"));
        }

        [Fact]
        public void SizeStringsStepUpAtEach1024()
        {
            Assert.Equal("1023 B", FileManagementHelper.GetSizeString(1023));
            Assert.Equal("2 KB", FileManagementHelper.GetSizeString(2048));
            Assert.Equal("3 MB", FileManagementHelper.GetSizeString(3L * 1024 * 1024));
        }

        [Fact]
        public void LogHelperWritesItsLogFile()
        {
            LogHelper.InitLogging();
            var marker = "marker " + Guid.NewGuid();
            LogHelper.LogInfo(marker);
            LogHelper.LogError(new InvalidOperationException("broken", new Exception("cause")));

            var log = Assert.Single(Directory.GetFiles(LogHelper.LogPath, "log-*.txt"));
            Assert.StartsWith(VallaLiaHelper.GetConfigFilePath(), log);
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = reader.ReadToEnd();
                Assert.Contains("[INF] " + marker, text);
                Assert.Contains("[ERR] Error Exception broken", text);
                Assert.Contains("[ERR] Inner Exception cause", text);
            }
        }
    }
}
