/*
 * Checks an update server for a newer version of an app. If the user agrees, it downloads a ZIP
 * package, verifies its SHA-256 checksum and replaces the top-level contents of the app folder
 * with it. CheckAndUpdateAsync posts the current version. PerformUpdateAsync then downloads into a
 * fresh temp folder and runs ExecuteUpdate(string, string) on a worker thread, which extracts to
 * staging, backs up what it will replace, deletes and copies, and restores the backup if a later
 * step throws. Excluded items (the updater's own files, the log, .set files and entries from
 * update_none.list) are never deleted or restored. Overall progress runs 0–60 for download, 60–70
 * for backup, 70–80 for delete and 80–100 for copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IO.Compression;

namespace selvovio
{
    /// <summary>
    /// Deserialized by Json.NET from the check response. checksum is compared as a hex SHA-256
    /// digest, and only packages with isZipFile set to true are applied.
    /// </summary>
    public class UpdateInfo
    {
        public string version { get; set; }
        public string fileName { get; set; }
        public string checksum { get; set; }
        public string releaseNotes { get; set; }
        public bool isZipFile { get; set; }
    }
    /// <summary>
    /// An update proceeds only when success and needsUpdate are both true and updateInfo is
    /// present. message is not read anywhere in this class.
    /// </summary>
    public class UpdateCheckResponse
    {
        public bool success { get; set; }
        public bool needsUpdate { get; set; }
        public string latestVersion { get; set; }
        public UpdateInfo updateInfo { get; set; }
        public string message { get; set; }
    }
    public class Updater : IDisposable
    {
        private readonly string _serverUrl;
        private readonly string _appName;
        private readonly string _currentVersion;
        private readonly string _applicationPath;
        /// <summary>
        /// Folder of the executable path given to the constructor. Every probe, exclusion lookup,
        /// delete, backup and copy works on the top level of this folder.
        /// </summary>
        private readonly string _applicationDirectory;
        private readonly WebClient _webClient;
        /// <summary>
        /// The log sits beside the app. Its file name is added to the exclusion list so the update
        /// never deletes the log while writing to it.
        /// </summary>
        private readonly string _logFilePath;

        /// <summary>
        /// Handlers run on whichever thread raises the event, including the pool thread that runs
        /// ExecuteUpdate.
        /// </summary>
        public event Action<string> StatusChanged;
        public event Action<int> OverallProgressChanged;
        /// <summary>
        /// Subscribers get the WebClient's own sender and event args unchanged.
        /// </summary>
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event Action<int> DeleteProgressChanged;
        public event Action<int> CopyProgressChanged;

        public Updater(string serverUrl, string appName, string currentVersion, string applicationPath)
        {
            // Each required argument that is null, empty or whitespace throws
            // ArgumentNullException carrying that parameter's name.
            if (string.IsNullOrWhiteSpace(serverUrl)) throw new ArgumentNullException("serverUrl");
            if (string.IsNullOrWhiteSpace(appName)) throw new ArgumentNullException("appName");
            if (string.IsNullOrWhiteSpace(currentVersion)) throw new ArgumentNullException("currentVersion");
            if (string.IsNullOrWhiteSpace(applicationPath)) throw new ArgumentNullException("applicationPath");

            // Removing trailing slashes means a base URL ending in '/' still yields a single slash
            // before "api" in the formatted request paths.
            _serverUrl = serverUrl.TrimEnd('/');
            _appName = appName;
            _currentVersion = currentVersion;
            _applicationPath = applicationPath;
            _applicationDirectory = Path.GetDirectoryName(_applicationPath);
            // The app name may contain characters that are illegal in file names, so it is
            // sanitized before it becomes part of the log name.
            string safeAppName = MakeSafeFileName(_appName);
            _logFilePath = Path.Combine(_applicationDirectory, safeAppName + "_update.log");
            _webClient = new WebClient();
            _webClient.Encoding = Encoding.UTF8;
            // Download progress is scaled into the first 60% of the overall bar. For example, 50%
            // downloaded becomes overall 30.
            _webClient.DownloadProgressChanged += delegate(object s, DownloadProgressChangedEventArgs e)
            {
                if (DownloadProgressChanged != null) DownloadProgressChanged(s, e);
                int p = e.ProgressPercentage;
                // Clamping keeps the scaled value within 0..60 whatever percentage the web client
                // reports.
                if (p < 0) p = 0;
                if (p > 100) p = 100;
                int overall = (int)(p * 0.6);
                RaiseOverallProgress(overall);
            };
        }

        /// <summary>
        /// Replaces each invalid file-name character with '_' and trims the result, so "My:App"
        /// becomes "My_App". Blank input gives "app".
        /// </summary>
        private static string MakeSafeFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return "app";
            char[] invalids = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalids.Length; i++)
                fileName = fileName.Replace(invalids[i], '_');
            return fileName.Trim();
        }

        /// <summary>
        /// Returns true only when an update was downloaded, verified and applied. It returns false
        /// for an invalid response, for no update being needed, or for a declined confirmation, and
        /// sends the reason through StatusChanged. Any exception is logged and then rethrown to the
        /// caller. A null callback counts as consent.
        /// </summary>
        public async Task<bool> CheckAndUpdateAsync(Func<UpdateInfo, bool> confirmationCallback)
        {
            try
            {
                RaiseStatus("업데이트 정보를 확인하는 중입니다...");
                // The log is rewritten at the start of each check, so it only covers the current
                // run.
                InitLog();
                string checkUrl = string.Format("{0}/api/{1}/check-update", _serverUrl, _appName);
                // Sends the body {"currentVersion": ...} as a JSON POST to
                // {server}/api/{app}/check-update.
                string payloadJson = JsonConvert.SerializeObject(new { currentVersion = _currentVersion });
                // The content type must be set before the upload so the JSON body is sent as
                // application/json.
                _webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                string result = await _webClient.UploadStringTaskAsync(new Uri(checkUrl), "POST", payloadJson);
                UpdateCheckResponse response = JsonConvert.DeserializeObject<UpdateCheckResponse>(result);

                // A body that deserializes to null is treated the same as success = false.
                if (response == null || !response.success)
                {
                    RaiseStatus("업데이트 서버 응답이 올바르지 않습니다.");
                    return false;
                }
                // needsUpdate without updateInfo counts as no update. Overall progress is set to
                // 100 so the bar shows completion.
                if (!response.needsUpdate || response.updateInfo == null)
                {
                    WriteLog("업데이트 불필요 - 이미 최신 버전입니다.");
                    RaiseStatus("이미 최신 버전을 사용 중입니다.");
                    RaiseOverallProgress(100);
                    return false;
                }

                // The callback runs where execution resumes after the await above. When called
                // from UpdateForm on the UI thread, that is the UI thread, so the callback can
                // show a dialog.
                bool confirmed = confirmationCallback == null || confirmationCallback(response.updateInfo);
                if (!confirmed)
                {
                    RaiseStatus("사용자가 업데이트를 취소했습니다.");
                    return false;
                }
                WriteLog("업데이트 발견 - 새 버전: " + response.updateInfo.version + ", 파일: " + response.updateInfo.fileName);
                return await PerformUpdateAsync(response.updateInfo);
            }
            catch (Exception ex)
            {
                WriteLog("[오류] 업데이트 중 예외 발생: " + ex.Message);
                // A bare throw keeps the original stack trace for the form's error message.
                throw;
            }
        }

        /// <summary>
        /// Reads update_none.list from appDir and adds its entries to the two lists in place. Blank
        /// lines and lines starting with '#' are skipped, and duplicates are ignored without regard
        /// to case. A plain name goes to the directory list if a folder with that name exists now,
        /// otherwise to the file list. A wildcard pattern is expanded once against the current
        /// top-level files and folders, so it only excludes names that exist when the update
        /// starts. A missing list is fine, but a list that cannot be read aborts the update.
        /// </summary>
        private void LoadExcludeList(string appDir, List<string> excludeFileNames, List<string> excludeDirNames)
        {
            string excludeFilePath = Path.Combine(appDir, "update_none.list");
            if (!File.Exists(excludeFilePath)) return;

            try
            {
                string[] lines = File.ReadAllLines(excludeFilePath, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();
                    if (string.IsNullOrEmpty(line) || line.StartsWith("#")) continue;

                    bool hasWildcard = (line.IndexOf('*') >= 0 || line.IndexOf('?') >= 0);
                    // Trailing slashes are dropped so "data/" and "data" name the same folder.
                    string cleanName = line.TrimEnd('\\', '/');

                    if (!hasWildcard)
                    {
                        if (Directory.Exists(Path.Combine(appDir, cleanName)))
                        {
                            if (!ListContainsIgnoreCase(excludeDirNames, cleanName)) excludeDirNames.Add(cleanName);
                        }
                        else
                        {
                            if (!ListContainsIgnoreCase(excludeFileNames, cleanName)) excludeFileNames.Add(cleanName);
                        }
                        continue;
                    }

                    // Errors while matching a pattern are swallowed, so a pattern the file system
                    // rejects simply excludes nothing. The directory match below still runs.
                    try
                    {
                        string[] files = Directory.GetFiles(appDir, line, SearchOption.TopDirectoryOnly);
                        for (int f = 0; f < files.Length; f++)
                        {
                            string fileName = Path.GetFileName(files[f]);
                            if (string.IsNullOrEmpty(fileName)) continue;
                            if (!ListContainsIgnoreCase(excludeFileNames, fileName)) excludeFileNames.Add(fileName);
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        string[] dirs = Directory.GetDirectories(appDir, line, SearchOption.TopDirectoryOnly);
                        for (int d = 0; d < dirs.Length; d++)
                        {
                            string dirName = Path.GetFileName(dirs[d]);
                            if (string.IsNullOrEmpty(dirName)) continue;
                            if (!ListContainsIgnoreCase(excludeDirNames, dirName)) excludeDirNames.Add(dirName);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read failure becomes an IOException. Because ExecuteUpdate calls this before
                // its try block, the error escapes before staging or backup starts.
                throw new IOException("제외 목록(update_none.list)을 읽을 수 없어 업데이트를 중단합니다: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Extracts the package into a freshly emptied staging folder and returns the number of
        /// files written; directory entries are not counted. Entries whose first path segment
        /// matches an excluded file name are skipped, so the package cannot overwrite the updater,
        /// its exclusion list or its log. Every destination is resolved to a full path and must lie
        /// inside staging, otherwise InvalidDataException aborts the update before any app file
        /// changes.
        /// </summary>
        private int ExtractZipToStaging(string zipFilePath, string stagingDir, List<string> excludeFileNames)
        {
            TryDeleteDirectory(stagingDir);
            Directory.CreateDirectory(stagingDir);
            string stagingFullPath = Path.GetFullPath(stagingDir).TrimEnd('\\');
            int extractCount = 0;
            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Both "update.exe" and "update.exe/x" give the top-level name "update.exe".
                    // Only excludeFileNames is consulted here.
                    string entryTopLevelName = entry.FullName.TrimEnd('\\', '/').Split('\\', '/')[0];
                    if (!string.IsNullOrEmpty(entryTopLevelName) &&
                        ListContainsIgnoreCase(excludeFileNames, entryTopLevelName)) continue;

                    // An entry such as "../x.dll" resolves outside staging and fails the check.
                    // Comparing against the path plus a trailing separator also stops a sibling
                    // folder such as "staging2" from passing as a prefix match.
                    string destinationPath = Path.GetFullPath(Path.Combine(stagingDir, entry.FullName));
                    bool pathOk = destinationPath.StartsWith(stagingFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                                  string.Equals(destinationPath, stagingFullPath, StringComparison.OrdinalIgnoreCase);
                    if (!pathOk) throw new InvalidDataException("ZIP 경로가 올바르지 않습니다: " + entry.FullName);

                    // An empty Name marks a directory entry, whose full name ends in a separator.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    else
                    {
                        string dir = Path.GetDirectoryName(destinationPath);
                        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                        entry.ExtractToFile(destinationPath, true);
                        extractCount++;
                    }
                }
            }
            WriteLog("staging 완료: " + stagingDir);
            return extractCount;
        }

        /// <summary>
        /// Copies every top-level file and folder that ApplyStagedFiles will delete into
        /// backup/files and backup/dirs, so RestoreBackup can put them back. It uses the same
        /// GetDeletableFiles/GetDeletableDirectories selection as the apply step, which keeps the
        /// two sets aligned as long as appDir does not change in between. Progress covers overall
        /// 60–70: with 3 of 6 items done it reports 60 + (int)(0.5 × 10) = 65, and the percentage
        /// goes through DeleteProgressChanged.
        /// </summary>
        private void BackupCurrentVersion(string appDir, string backupDir, List<string> excludeFileNames, List<string> excludeDirNames)
        {
            TryDeleteDirectory(backupDir);
            Directory.CreateDirectory(backupDir);
            string backupFilesDir = Path.Combine(backupDir, "files");
            string backupDirsDir = Path.Combine(backupDir, "dirs");
            Directory.CreateDirectory(backupFilesDir);
            Directory.CreateDirectory(backupDirsDir);

            List<string> deletableFiles = GetDeletableFiles(appDir, excludeFileNames);
            List<string> deletableDirs = GetDeletableDirectories(appDir, excludeDirNames);
            int total = deletableFiles.Count + deletableDirs.Count;
            int done = 0;
            // With nothing to back up, progress jumps straight to the end of this phase.
            if (total == 0)
            {
                RaiseDeleteProgress(100);
                RaiseOverallProgress(70);
                return;
            }

            foreach (string filePath in deletableFiles)
            {
                // Files are stored flat by name. Names cannot clash because they all come from the
                // same single folder.
                File.Copy(filePath, Path.Combine(backupFilesDir, Path.GetFileName(filePath)), true);
                done++;
                ReportPhaseProgress(done, total, true, 60, 10);
            }
            foreach (string dirPath in deletableDirs)
            {
                CopyDirectory(dirPath, Path.Combine(backupDirsDir, Path.GetFileName(dirPath)));
                done++;
                ReportPhaseProgress(done, total, true, 60, 10);
            }
        }

        /// <summary>
        /// Deletes the non-excluded top-level files and folders of appDir, then copies every staged
        /// file into appDir under the same relative path. Any failed delete or copy throws, which
        /// lets ExecuteUpdate(string, string) restore the backup. Deletion maps to overall 70–80
        /// and copying to 80–100.
        /// </summary>
        private void ApplyStagedFiles(string appDir, string stagingDir, List<string> excludeFileNames, List<string> excludeDirNames)
        {
            // The selection is recomputed here with the same rules as the backup. Excluded names
            // and .set files stay in place.
            List<string> deletableFiles = GetDeletableFiles(appDir, excludeFileNames);
            List<string> deletableDirs = GetDeletableDirectories(appDir, excludeDirNames);
            int total = deletableFiles.Count + deletableDirs.Count;
            int done = 0;
            if (total == 0)
            {
                RaiseDeleteProgress(100);
            }
            else
            {
                foreach (string filePath in deletableFiles)
                {
                    if (File.Exists(filePath)) File.Delete(filePath);
                    done++;
                    ReportPhaseProgress(done, total, true, 70, 10);
                }
                foreach (string dirPath in deletableDirs)
                {
                    if (Directory.Exists(dirPath)) Directory.Delete(dirPath, true);
                    done++;
                    ReportPhaseProgress(done, total, true, 70, 10);
                }
            }

            string[] stagedFiles = Directory.GetFiles(stagingDir, "*", SearchOption.AllDirectories);
            int copyTotal = stagedFiles.Length;
            int copyDone = 0;
            // An empty staging folder throws only after the old files are already deleted, so the
            // caller's restore path runs.
            if (copyTotal == 0) throw new Exception("staging 폴더에 파일이 없습니다.");

            foreach (string sourceFile in stagedFiles)
            {
                // For example, a staging path ending in "\staging" and a file "\staging\bin\a.dll"
                // give "bin\a.dll". This works because GetFiles returns paths that start with the
                // stagingDir string as passed.
                string relativePath = sourceFile.Substring(stagingDir.Length).TrimStart(Path.DirectorySeparatorChar);
                string targetPath = Path.Combine(appDir, relativePath);
                string targetDir = Path.GetDirectoryName(targetPath);
                // Parent folders are created per file, so nested paths from the package are
                // rebuilt under appDir.
                if (!string.IsNullOrEmpty(targetDir)) Directory.CreateDirectory(targetDir);
                File.Copy(sourceFile, targetPath, true);
                copyDone++;
                ReportPhaseProgress(copyDone, copyTotal, false, 80, 20);
            }
        }

        /// <summary>
        /// Rolls appDir back. It first deletes whatever non-excluded top-level entries exist now,
        /// whether old or partly copied new files, then copies backup/files and backup/dirs back
        /// in. Excluded items were never touched, so they need no restore. An exception here is
        /// thrown from inside ExecuteUpdate's catch block and replaces the original one.
        /// </summary>
        private void RestoreBackup(string appDir, string backupDir, List<string> excludeFileNames, List<string> excludeDirNames)
        {
            List<string> currentFiles = GetDeletableFiles(appDir, excludeFileNames);
            for (int i = 0; i < currentFiles.Count; i++)
            {
                if (File.Exists(currentFiles[i])) File.Delete(currentFiles[i]);
            }
            List<string> currentDirs = GetDeletableDirectories(appDir, excludeDirNames);
            for (int i = 0; i < currentDirs.Count; i++)
            {
                if (Directory.Exists(currentDirs[i])) Directory.Delete(currentDirs[i], true);
            }

            string backupFilesDir = Path.Combine(backupDir, "files");
            if (Directory.Exists(backupFilesDir))
            {
                string[] files = Directory.GetFiles(backupFilesDir, "*", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < files.Length; i++)
                {
                    File.Copy(files[i], Path.Combine(appDir, Path.GetFileName(files[i])), true);
                }
            }
            string backupDirsDir = Path.Combine(backupDir, "dirs");
            if (Directory.Exists(backupDirsDir))
            {
                string[] dirs = Directory.GetDirectories(backupDirsDir, "*", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < dirs.Length; i++)
                {
                    CopyDirectory(dirs[i], Path.Combine(appDir, Path.GetFileName(dirs[i])));
                }
            }
        }

        /// <summary>
        /// Returns full paths of the top-level files in appDir that are neither named in
        /// excludeFileNames (ignoring case) nor have a .set extension. This list drives backup,
        /// delete and restore alike.
        /// </summary>
        private List<string> GetDeletableFiles(string appDir, List<string> excludeFileNames)
        {
            List<string> result = new List<string>();
            string[] files = Directory.GetFiles(appDir, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < files.Length; i++)
            {
                string fileName = Path.GetFileName(files[i]);
                string extension = Path.GetExtension(files[i]);
                bool excluded = ListContainsIgnoreCase(excludeFileNames, fileName);
                if (!string.IsNullOrEmpty(extension) &&
                    extension.Equals(".set", StringComparison.OrdinalIgnoreCase))
                {
                    excluded = true;
                }
                if (!excluded) result.Add(files[i]);
            }
            return result;
        }

        /// <summary>
        /// Top-level folders not named in excludeDirNames, matched ignoring case. Folders are
        /// always handled whole, never file by file.
        /// </summary>
        private List<string> GetDeletableDirectories(string appDir, List<string> excludeDirNames)
        {
            List<string> result = new List<string>();
            string[] dirs = Directory.GetDirectories(appDir, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < dirs.Length; i++)
            {
                string dirName = Path.GetFileName(dirs[i]);
                if (!ListContainsIgnoreCase(excludeDirNames, dirName)) result.Add(dirs[i]);
            }
            return result;
        }

        /// <summary>
        /// Recursively copies sourceDir into destinationDir. It first recreates every subfolder, so
        /// empty ones are kept, and then copies every file with overwrite. Relative paths come from
        /// cutting the sourceDir prefix off each enumerated path.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            Directory.CreateDirectory(destinationDir);
            string[] dirs = Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories);
            for (int i = 0; i < dirs.Length; i++)
            {
                string relative = dirs[i].Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar);
                Directory.CreateDirectory(Path.Combine(destinationDir, relative));
            }
            string[] files = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string relative = files[i].Substring(sourceDir.Length).TrimStart(Path.DirectorySeparatorChar);
                string targetPath = Path.Combine(destinationDir, relative);
                string targetDir = Path.GetDirectoryName(targetPath);
                if (!string.IsNullOrEmpty(targetDir)) Directory.CreateDirectory(targetDir);
                File.Copy(files[i], targetPath, true);
            }
        }

        /// <summary>
        /// Turns done/total into a phase percentage for the delete or copy event, plus an overall
        /// value of overallBase and the same fraction of overallRange. For example, done 3, total
        /// 4, base 80 and range 20 give phase 75 and overall 95. A total below 1 is treated as 1 to
        /// avoid dividing by zero.
        /// </summary>
        private void ReportPhaseProgress(int done, int total, bool deletePhase, int overallBase, int overallRange)
        {
            if (total < 1) total = 1;
            int pct = (int)(((double)done / total) * 100);
            if (deletePhase) RaiseDeleteProgress(pct);
            else RaiseCopyProgress(pct);
            int overall = overallBase + (int)(((double)done / total) * overallRange);
            RaiseOverallProgress(overall);
        }

        /// <summary>
        /// Best-effort recursive delete: a null or empty path, a missing folder or any failure is
        /// silently ignored.
        /// </summary>
        private void TryDeleteDirectory(string path)
        {
            try { if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) Directory.Delete(path, true); }
            catch { }
        }

        /// <summary>
        /// Checks that the app folder is writable, downloads the package into a new temp folder,
        /// verifies it and then applies it off the calling thread. A download or checksum failure
        /// deletes the temp folder and throws. After that point, the finally block in ExecuteUpdate
        /// removes the temp folder. Returns true once the files are applied.
        /// </summary>
        private async Task<bool> PerformUpdateAsync(UpdateInfo updateInfo)
        {
            if (updateInfo == null) throw new ArgumentNullException("updateInfo");
            // A non-ZIP package is rejected before anything is downloaded.
            if (!updateInfo.isZipFile) throw new Exception("현재는 ZIP 형식 업데이트만 지원합니다.");

            // Probing first makes a read-only install folder fail before the download rather than
            // after it.
            EnsureWritableTargetDirectory();
            RaiseStatus("업데이트 패키지 다운로드 준비 중...");
            // The GUID in "N" format (32 hex digits, no dashes) gives each run its own folder, so
            // leftovers from earlier runs cannot collide.
            string tempDir = Path.Combine(Path.GetTempPath(), "AppUpdate_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            string downloadPath = Path.Combine(tempDir, updateInfo.fileName);
            // The app name and file name are percent-escaped for use as URL path segments.
            string downloadUrl = string.Format(
                "{0}/api/{1}/download/{2}",
                _serverUrl,
                Uri.EscapeDataString(_appName),
                Uri.EscapeDataString(updateInfo.fileName));
            RaiseStatus("업데이트 패키지 다운로드 중...");
            try
            {
                // This download drives the 0–60 part of the overall bar through the handler
                // attached in the constructor.
                await _webClient.DownloadFileTaskAsync(new Uri(downloadUrl), downloadPath);
            }
            catch (Exception dex)
            {
                WriteLog("[오류] 다운로드 실패: " + dex.Message);
                try { Directory.Delete(tempDir, true); } catch { }
                throw;
            }
            
            WriteLog("다운로드 완료: " + downloadPath);
            RaiseStatus("다운로드 파일 검증 중...");
            // A missing checksum fails verification, so a package without one is never applied.
            bool hashMatched = VerifyChecksum(downloadPath, updateInfo.checksum);
            if (!hashMatched)
            {
                WriteLog("[오류] 체크섬 검증 실패");
                try { Directory.Delete(tempDir, true); } catch { }
                throw new Exception("다운로드된 파일의 무결성 검사에 실패했습니다.");
            }
            WriteLog("체크섬 검증 성공");

            RaiseStatus("기존 파일 정리 및 새 버전 적용 중...");
            // ExecuteUpdate does blocking file work, so it runs on a pool thread. Its events
            // therefore reach subscribers from that thread.
            await Task.Run(() => ExecuteUpdate(downloadPath, tempDir));
            RaiseOverallProgress(100);
            RaiseStatus("업데이트 적용을 완료했습니다.");
            WriteLog("=== 업데이트 적용 완료 ===");
            return true;
        }

        /// <summary>
        /// Hashes the whole file with SHA-256 and compares the lowercase hex digest with the
        /// trimmed expected value, ignoring case, so an uppercase digest from the server also
        /// matches. A blank expected value returns false without hashing.
        /// </summary>
        private bool VerifyChecksum(string filePath, string expectedChecksum)
        {
            if (string.IsNullOrWhiteSpace(expectedChecksum)) return false;
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                byte[] hash = sha.ComputeHash(stream);
                // BitConverter gives "AB-CD-...". Removing the dashes leaves a 64-character hex
                // string.
                string actual = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                return string.Equals(actual, expectedChecksum.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Linear ordinal search that ignores case. It is used for every exclusion check and to
        /// keep duplicates out of the exclusion lists.
        /// </summary>
        private static bool ListContainsIgnoreCase(List<string> list, string value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (string.Equals(list[i], value, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Clamps to 0..100 and calls subscribers, swallowing any exception a handler throws so a
        /// UI error cannot abort file work.
        /// </summary>
        private void RaiseDeleteProgress(int value)
        {
            if (value < 0) value = 0;
            if (value > 100) value = 100;
            Action<int> handler = DeleteProgressChanged;
            if (handler != null)
            {
                try { handler(value); } catch { }
            }
        }

        /// <summary>
        /// Same clamping and handler isolation as RaiseDeleteProgress, for the copy phase.
        /// </summary>
        private void RaiseCopyProgress(int value)
        {
            if (value < 0) value = 0;
            if (value > 100) value = 100;
            Action<int> handler = CopyProgressChanged;
            if (handler != null)
            {
                try { handler(value); } catch { }
            }
        }

        /// <summary>
        /// Applies a verified package in steps that must run in this order: build the exclusions,
        /// extract to staging, back up, then apply. backupDone marks the point after which appDir
        /// may have changed, and only a failure after that point runs RestoreBackup before
        /// rethrowing. The finally block deletes workingRoot, which holds the ZIP, staging and
        /// backup, so the backup no longer exists once this method returns.
        /// </summary>
        private void ExecuteUpdate(string zipFilePath, string workingRoot)
        {
            string appDir = _applicationDirectory;
            string stagingDir = Path.Combine(workingRoot, "staging");
            string backupDir = Path.Combine(workingRoot, "backup");
            List<string> excludeFileNames = new List<string>();
            List<string> excludeDirNames = new List<string>();
            // The updater's executable, its config, the JSON library, the exclusion list and the
            // log are always in the list. They are therefore never deleted, backed up, restored or
            // extracted over.
            excludeFileNames.Add("update.exe");
            excludeFileNames.Add("update.exe.config");
            excludeFileNames.Add("Newtonsoft.Json.dll");
            excludeFileNames.Add("update_none.list");
            excludeFileNames.Add(Path.GetFileName(_logFilePath));
            // This runs before the try block, so an unreadable exclusion list throws before any
            // staging or backup.
            LoadExcludeList(appDir, excludeFileNames, excludeDirNames);
            bool backupDone = false;

            try
            {
                RaiseDeleteProgress(0);
                RaiseCopyProgress(0);
                RaiseStatus("업데이트 패키지를 임시 폴더에서 검증 중입니다...");
                int extractedCount = ExtractZipToStaging(zipFilePath, stagingDir, excludeFileNames);
                // A package containing only directory entries or excluded names is refused here,
                // before the backup.
                if (extractedCount < 1) throw new Exception("ZIP 패키지에 복사할 파일이 없습니다.");

                RaiseStatus("기존 버전을 백업 중입니다...");
                BackupCurrentVersion(appDir, backupDir, excludeFileNames, excludeDirNames);
                // A failure during BackupCurrentVersion needs no restore, because backing up only
                // reads from appDir.
                backupDone = true;
                RaiseStatus("새 버전 파일 적용 중입니다...");
                ApplyStagedFiles(appDir, stagingDir, excludeFileNames, excludeDirNames);
                WriteLog(string.Format("staging 파일 {0}개를 적용했습니다.", extractedCount));
            }
            catch (Exception ex)
            {
                WriteLog("[오류] 업데이트 적용 실패: " + ex.Message);
                if (backupDone)
                {
                    RaiseStatus("업데이트 실패. 백업 복구 중입니다...");
                    RestoreBackup(appDir, backupDir, excludeFileNames, excludeDirNames);
                    WriteLog("백업 복구 완료");
                }
                // The exception is rethrown after any restore, so PerformUpdateAsync and the form
                // still see the failure.
                throw;
            }
            finally
            {
                RaiseStatus("임시 파일 정리 중입니다...");
                // Runs on success and failure alike. Errors while deleting are ignored.
                TryDeleteDirectory(workingRoot);
            }
        }

        /// <summary>
        /// Applies the ZIP directly over appDir, with no staging, backup or restore. It repeats the
        /// exclusion loading and deletable selection inline, then deletes every selected top-level
        /// file and folder and extracts every entry. Each success or failure is counted and logged
        /// rather than thrown. Overall progress spans 60–100 across all deletes plus all entries,
        /// and finally the ZIP's folder is deleted.
        /// </summary>
        private void ExecuteUpdate(string zipFilePath)
        {
            string appDir = _applicationDirectory;
            List<string> excludeFileNames = new List<string>();
            List<string> excludeDirNames = new List<string>();

            excludeFileNames.Add("update.exe");
            excludeFileNames.Add("update.exe.config");
            excludeFileNames.Add("Newtonsoft.Json.dll");
            excludeFileNames.Add("update_none.list");
            excludeFileNames.Add(Path.GetFileName(_logFilePath));

            // Uses the same rules as LoadExcludeList: plain names are classified by what exists
            // now, patterns are expanded once, and an unreadable list aborts with IOException.
            string excludeFilePath = Path.Combine(appDir, "update_none.list");
            if (File.Exists(excludeFilePath))
            {
                try
                {
                    string[] lines = File.ReadAllLines(excludeFilePath, Encoding.UTF8);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string line = lines[i].Trim();
                        if (string.IsNullOrEmpty(line) || line.StartsWith("#")) continue;

                        bool hasWildcard = (line.IndexOf('*') >= 0 || line.IndexOf('?') >= 0);
                        string cleanName = line.TrimEnd('\\', '/');

                        if (!hasWildcard)
                        {
                            if (Directory.Exists(Path.Combine(appDir, cleanName)))
                            {
                                if (!ListContainsIgnoreCase(excludeDirNames, cleanName)) excludeDirNames.Add(cleanName);
                            }
                            else
                            {
                                if (!ListContainsIgnoreCase(excludeFileNames, cleanName)) excludeFileNames.Add(cleanName);
                            }
                            continue;
                        }

                        // Pattern-matching errors are swallowed here as well.
                        try
                        {
                            string[] files = Directory.GetFiles(appDir, line, SearchOption.TopDirectoryOnly);
                            for (int f = 0; f < files.Length; f++)
                            {
                                string fileName = Path.GetFileName(files[f]);
                                if (string.IsNullOrEmpty(fileName)) continue;
                                if (!ListContainsIgnoreCase(excludeFileNames, fileName)) excludeFileNames.Add(fileName);
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            string[] dirs = Directory.GetDirectories(appDir, line, SearchOption.TopDirectoryOnly);
                            for (int d = 0; d < dirs.Length; d++)
                            {
                                string dirName = Path.GetFileName(dirs[d]);
                                if (string.IsNullOrEmpty(dirName)) continue;
                                if (!ListContainsIgnoreCase(excludeDirNames, dirName)) excludeDirNames.Add(dirName);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new IOException("제외 목록(update_none.list)을 읽을 수 없어 업데이트를 중단합니다: " + ex.Message, ex);
                }
            }

            string[] currentFiles = Directory.GetFiles(
                appDir,
                "*",
                SearchOption.TopDirectoryOnly);

            List<string> deletableFilesTop = new List<string>();

            for (int i = 0; i < currentFiles.Length; i++)
            {
                string fileName = Path.GetFileName(currentFiles[i]);
                string extension = Path.GetExtension(currentFiles[i]);

                bool excluded = ListContainsIgnoreCase(excludeFileNames, fileName);

                // .set 확장자는 항상 제외 (사용자별 설정 파일 보존)
                if (!string.IsNullOrEmpty(extension) &&
                    extension.Equals(".set", StringComparison.OrdinalIgnoreCase))
                {
                    excluded = true;
                }

                if (!excluded)
                {
                    deletableFilesTop.Add(currentFiles[i]);
                }
            }

            string[] currentDirs = Directory.GetDirectories(appDir, "*", SearchOption.TopDirectoryOnly);
            List<string> deletableDirs = new List<string>();
            for (int i = 0; i < currentDirs.Length; i++)
            {
                string dirName = Path.GetFileName(currentDirs[i]);
                if (!ListContainsIgnoreCase(excludeDirNames, dirName))
                {
                    deletableDirs.Add(currentDirs[i]);
                }
            }

            int zipEntryCountForCopy;
            // The archive is opened once just to count entries, so copy progress has a fixed total
            // before deletion starts.
            using (ZipArchive archiveProbe = ZipFile.OpenRead(zipFilePath))
            {
                zipEntryCountForCopy = archiveProbe.Entries.Count;
            }
            int deleteTotal = deletableFilesTop.Count + deletableDirs.Count;
            // Clamped to 1 so an empty folder does not divide by zero in the percentage.
            if (deleteTotal < 1) deleteTotal = 1;
            int deleteDone = 0;
            RaiseDeleteProgress(0);

            // Each deleted item and each ZIP entry, directory entries included, is one step toward
            // the 60–100 overall range.
            int totalSteps = deletableFilesTop.Count + deletableDirs.Count + zipEntryCountForCopy;
            if (totalSteps <= 0) totalSteps = 1;
            int doneSteps = 0;
            int baseOverall = 60;
            int overallRange = 40;

            // Maps steps onto 60–100. For example, 10 of 40 steps gives 60 + (int)(0.25 × 40) =
            // 70, and the result is held between 60 and 100.
            Action reportOverall = delegate
            {
                double ratio = (double)doneSteps / totalSteps;
                int value = baseOverall + (int)(ratio * overallRange);
                if (value < baseOverall) value = baseOverall;
                if (value > 100) value = 100;
                RaiseOverallProgress(value);
            };

            // Failures are counted and logged instead of thrown, and the summary line below
            // reports these counts.
            int deleteFileSuccess = 0;
            int deleteFileFail = 0;
            int deleteDirSuccess = 0;
            int deleteDirFail = 0;
            int extractSuccess = 0;
            int extractFail = 0;

            WriteLog(string.Format(
                "삭제 대상: 파일 {0}개, 폴더 {1}개",
                deletableFilesTop.Count,
                deletableDirs.Count));

            RaiseStatus("기존 파일 삭제 중...");
            for (int i = 0; i < deletableFilesTop.Count; i++)
            {
                string filePath = deletableFilesTop[i];

                try
                {
                    File.Delete(filePath);
                    deleteFileSuccess++;
                    WriteLog("[삭제 성공] " + Path.GetFileName(filePath));
                }
                catch (Exception delEx)
                {
                    deleteFileFail++;
                    WriteLog("[삭제 실패] " + Path.GetFileName(filePath) + " - " + delEx.Message);
                }

                deleteDone++;
                doneSteps++;
                int percent = (int)(((double)deleteDone / deleteTotal) * 100);
                RaiseDeleteProgress(percent);
                reportOverall();
            }

            RaiseStatus("기존 폴더 삭제 중...");
            for (int i = 0; i < deletableDirs.Count; i++)
            {
                string dirPath = deletableDirs[i];

                try
                {
                    Directory.Delete(dirPath, true);
                    deleteDirSuccess++;
                    WriteLog("[폴더삭제 성공] " + Path.GetFileName(dirPath));
                }
                catch (Exception delEx)
                {
                    deleteDirFail++;
                    WriteLog("[폴더삭제 실패] " + Path.GetFileName(dirPath) + " - " + delEx.Message);
                }

                deleteDone++;
                doneSteps++;
                int percent = (int)(((double)deleteDone / deleteTotal) * 100);
                RaiseDeleteProgress(percent);
                reportOverall();
            }
            RaiseDeleteProgress(100);

            int copyTotal = zipEntryCountForCopy;
            if (copyTotal < 1) copyTotal = 1;
            int copyDone = 0;
            RaiseCopyProgress(0);

            WriteLog(string.Format("ZIP 압축 해제 시작 - 엔트리 {0}개", zipEntryCountForCopy));
            RaiseStatus("새 파일 복사 중...");
            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                for (int i = 0; i < archive.Entries.Count; i++)
                {
                    ZipArchiveEntry entry = archive.Entries[i];
                    string destinationPath = Path.Combine(appDir, entry.FullName);
                    string destDir = Path.GetDirectoryName(destinationPath);
                    // Each entry's parent folder is created first, so nested files extract even
                    // when the ZIP has no explicit directory entries.
                    if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Directory entries write nothing but still count as a step, so copy progress
                    // reaches 100%.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        copyDone++;
                        doneSteps++;
                        int percent = (int)(((double)copyDone / copyTotal) * 100);
                        RaiseCopyProgress(percent);
                        reportOverall();
                        continue;
                    }

                    try
                    {
                        if (File.Exists(destinationPath))
                        {
                            File.Delete(destinationPath);
                        }
                        entry.ExtractToFile(destinationPath, true);
                        extractSuccess++;
                        WriteLog("[추출 성공] " + entry.FullName);
                    }
                    catch (Exception extractEx)
                    {
                        extractFail++;
                        WriteLog("[추출 실패] " + entry.FullName + " - " + extractEx.Message);
                    }

                    copyDone++;
                    doneSteps++;
                    int percent2 = (int)(((double)copyDone / copyTotal) * 100);
                    RaiseCopyProgress(percent2);
                    reportOverall();
                }
            }
            RaiseCopyProgress(100);

            WriteLog(string.Format(
                "--- 결과 요약 --- 파일삭제: 성공 {0} / 실패 {1}, 폴더삭제: 성공 {2} / 실패 {3}, 파일추출: 성공 {4} / 실패 {5}",
                deleteFileSuccess, deleteFileFail, deleteDirSuccess, deleteDirFail, extractSuccess, extractFail));

            // Partial failure only adds a warning to the log. The method still returns normally.
            if (deleteFileFail > 0 || deleteDirFail > 0 || extractFail > 0)
            {
                WriteLog("[경고] 일부 작업이 실패했습니다. 상세 내용은 위 로그를 확인하세요.");
            }

            RaiseStatus("임시 파일 정리 중...");
            try
            {
                // The ZIP's own folder is removed together with everything in it.
                string tempDir = Path.GetDirectoryName(zipFilePath);
                if (!string.IsNullOrEmpty(tempDir) && Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch
            {
                // 실패해도 치명적이지 않으므로 무시합니다.
            }
        }

        /// <summary>
        /// Writes and then deletes a uniquely named probe file in the app folder. If either step
        /// fails, it throws an Exception that wraps the cause, so missing permissions surface
        /// before downloading. The GUID in the name avoids clashing with a real file or with a
        /// probe left by an earlier run.
        /// </summary>
        private void EnsureWritableTargetDirectory()
        {
            string probePath = Path.Combine(
                _applicationDirectory,
                ".update_write_probe_" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probePath, "write-check", Encoding.ASCII);
                File.Delete(probePath);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "업데이트 대상 폴더에 파일 쓰기/삭제가 불가능합니다.",
                    ex);
            }
        }

        /// <summary>
        /// Starts a new log file, overwriting any old one, with a header giving local time, app
        /// name, current version and folder. Failures are ignored, and WriteLog then keeps trying
        /// to append.
        /// </summary>
        private void InitLog()
        {
            try
            {
                File.WriteAllText(_logFilePath, 
                    string.Format(
                        "=== 업데이트 로그 시작: {0} ==={1}앱: {2}, 현재 버전: {3}, 경로: {4}{1}",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        Environment.NewLine,
                        _appName,
                        _currentVersion,
                        _applicationDirectory
                    ),
                    Encoding.UTF8);
            }
            catch
            {
                // 로그 실패는 치명적이지 않음
            }
        }

        /// <summary>
        /// Appends one line stamped with local time. Any I/O error is swallowed, so logging never
        /// makes an update fail.
        /// </summary>
        private void WriteLog(string message)
        {
            try
            {
                string logLine = string.Format("[{0}] {1}{2}", 
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    message,
                    Environment.NewLine);
                File.AppendAllText(_logFilePath, logLine, Encoding.UTF8);
            }
            catch
            {
                // 로그 실패는 치명적이지 않음
            }
        }

        /// <summary>
        /// Exceptions from handlers are swallowed so a failing subscriber cannot break the update
        /// flow.
        /// </summary>
        private void RaiseStatus(string msg)
        {
            Action<string> handler = StatusChanged;
            if (handler != null)
            {
                try { handler(msg); }
                catch { }
            }
        }

        /// <summary>
        /// Clamps to 0..100, which keeps the values UpdateForm assigns to its progress bar within
        /// range.
        /// </summary>
        private void RaiseOverallProgress(int value)
        {
            if (value < 0) value = 0;
            if (value > 100) value = 100;
            Action<int> handler = OverallProgressChanged;
            if (handler != null)
            {
                try { handler(value); }
                catch { }
            }
        }

        /// <summary>
        /// Disposes the shared WebClient, which served both the check request and the download.
        /// </summary>
        public void Dispose()
        {
            if (_webClient != null)
            {
                _webClient.Dispose();
            }
        }
    }
}
