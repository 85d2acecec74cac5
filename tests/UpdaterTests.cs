/*
 * Runs Updater against the VendorServer with a new app folder and a 2.0.0 release for each test,
 * and also clicks Form1's update button. The constructor fills the folder with old files, a user
 * file named in update_none.list and a .set file. It then publishes a zip that overlaps some of
 * them, and the tests compare the whole folder before and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using selvovio;
using Xunit;

namespace PDF_Overlay.Tests
{
    /// <summary>작업 20: update.exe가 하듯 Updater를 서버 대역에 돌리고, 작업 12: Form1의 업데이트 확인</summary>
    public class UpdaterTests
    {
        /// <summary>
        /// A unique app name gives each test its own release folder, so the 2.0.0 zip never already
        /// exists.
        /// </summary>
        private readonly string _app = "App" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _dir = Temp.NewDir();
        private readonly string _zip;

        public UpdaterTests()
        {
            File.WriteAllText(Path.Combine(_dir, "App.exe"), "old");
            File.WriteAllText(Path.Combine(_dir, "old.dll"), "old");
            File.WriteAllText(Path.Combine(_dir, "keep.txt"), "mine");
            File.WriteAllText(Path.Combine(_dir, "user.set"), "mine");
            File.WriteAllText(Path.Combine(_dir, "update_none.list"), "# 사용자 파일\nkeep.txt\n");
            _zip = TestServer.Publish(_app, "2.0.0", new Dictionary<string, string>
            {
                ["App.exe"] = "new",
                ["keep.txt"] = "theirs",
                ["sub/data.txt"] = "new",
            });
        }

        private Updater NewUpdater(string currentVersion) =>
            new Updater(TestServer.Url, _app, currentVersion, Path.Combine(_dir, "App.exe"));

        /// <summary>
        /// Maps paths relative to _dir to file contents. The updater's _update.log is left out, so
        /// comparisons ignore it.
        /// </summary>
        private Dictionary<string, string> Folder() =>
            Directory.GetFiles(_dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("_update.log"))
                .ToDictionary(f => f.Substring(_dir.Length + 1), File.ReadAllText);

        [Fact]
        public async Task Update_ReplacesFiles_KeepsListedAndSetFiles_Logs()
        {
            var statuses = new List<string>();
            int progress = 0;
            using (var updater = NewUpdater("1.0.0"))
            {
                updater.StatusChanged += statuses.Add;
                updater.OverallProgressChanged += p => progress = p;
                UpdateInfo offered = null;
                Assert.True(await updater.CheckAndUpdateAsync(info => { offered = info; return true; }));
                Assert.Equal("2.0.0", offered.version);
            }
            // App.exe and sub/data.txt come from the zip and old.dll is gone. keep.txt stays
            // "mine" although the zip holds "theirs", and user.set is kept as well.
            Assert.Equal(new Dictionary<string, string>
            {
                ["App.exe"] = "new",
                ["keep.txt"] = "mine",
                ["user.set"] = "mine",
                ["update_none.list"] = "# 사용자 파일\nkeep.txt\n",
                [Path.Combine("sub", "data.txt")] = "new",
            }, Folder());
            Assert.Contains("=== 업데이트 적용 완료 ===", File.ReadAllText(Path.Combine(_dir, _app + "_update.log")));
            Assert.Contains("업데이트 적용을 완료했습니다.", statuses);
            Assert.Equal(100, progress);
        }

        [Fact]
        public async Task Update_ChecksumMismatch_ThrowsAndLeavesFolder()
        {
            var before = Folder();
            using (var updater = NewUpdater("1.0.0"))
            {
                var error = await Assert.ThrowsAnyAsync<Exception>(() => updater.CheckAndUpdateAsync(info =>
                {
                    // The server computed the zip's SHA-256 when answering check-update. Changing
                    // the file in this callback makes the downloaded bytes miss that checksum.
                    File.AppendAllText(_zip, "변조");
                    return true;
                }));
                Assert.Equal("다운로드된 파일의 무결성 검사에 실패했습니다.", error.Message);
            }
            Assert.Equal(before, Folder());
        }

        [Fact]
        public async Task Update_ListOrBackedUpFileLocked_ThrowsAndLeavesFolder()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "data"));
            File.WriteAllText(Path.Combine(_dir, "data", "a.txt"), "mine");
            var before = Folder();
            foreach (string locked in new[] { "update_none.list", Path.Combine("data", "a.txt") })
            {
                // FileShare.None makes every other open of the file fail while this handle lives.
                using (File.Open(Path.Combine(_dir, locked), FileMode.Open, FileAccess.Read, FileShare.None))
                using (var updater = NewUpdater("1.0.0"))
                {
                    await Assert.ThrowsAnyAsync<Exception>(() => updater.CheckAndUpdateAsync(info => true));
                }
                Assert.Equal(before, Folder());
            }
        }

        [Fact]
        public async Task Update_UpToDate_ReturnsFalseAndChangesNothing()
        {
            var before = Folder();
            using (var updater = NewUpdater("2.0.0"))
            {
                // The installed version 2.0.0 equals the server's latest, so no update is offered,
                // and the callback throws if it is reached.
                Assert.False(await updater.CheckAndUpdateAsync(info => throw new InvalidOperationException("묻지 않아야 합니다")));
            }
            Assert.Equal(before, Folder());
        }

        [Fact]
        public void UpdateButton_NewerAsks_SameSaysCurrent_NoneWarns()
        {
            string releases = Path.Combine(TestServer.Releases, Form1.app_name);
            // Releases are shared by all tests, so the folder is emptied first. Form1's title
            // shows 1.3.1, so 1.3.2 is newer.
            if (Directory.Exists(releases)) Directory.Delete(releases, true);
            TestServer.Publish(Form1.app_name, "1.3.2", new Dictionary<string, string> { ["PDF_Overlay.exe"] = "new" });
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                using (var dialogs = new Dialogs(answer: text => DialogResult.No))
                {
                    Ui.Find<Button>(form, "btnUpdate").PerformClick();
                    Ui.PumpUntil(() => dialogs.Messages.Count == 1);
                    Assert.StartsWith("새로운 버전이 있습니다.\n\n서버 최신 버전: 1.3.2", dialogs.Last);

                    // Renaming the zip makes the server's latest version equal the running 1.3.1.
                    File.Move(Path.Combine(releases, "1.3.2.zip"), Path.Combine(releases, "1.3.1.zip"));
                    Ui.Find<Button>(form, "btnUpdate").PerformClick();
                    Ui.PumpUntil(() => dialogs.Messages.Count == 2);
                    Assert.EndsWith("현재 최신 버전을 사용 중입니다.", dialogs.Last);

                    // With the folder gone, the server lists no versions and returns no
                    // latestVersion.
                    Directory.Delete(releases, true);
                    Ui.Find<Button>(form, "btnUpdate").PerformClick();
                    Ui.PumpUntil(() => dialogs.Messages.Count == 3);
                    Assert.StartsWith("업데이트 서버에 연결할 수 없거나, 버전 정보를 가져오지 못했습니다.", dialogs.Last);
                }
            });
        }
    }
}
