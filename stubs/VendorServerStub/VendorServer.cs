// 공급사 서버의 대역(stand-in)입니다. 실제 서버는 구할 수 없으므로, PDF_Overlay와 update.exe가
// 호출하는 계정·포인트·업데이트 API만 자체 메모리와 releases 폴더로 실제 처리합니다.
// 새 계정은 0 포인트(미결제)로 시작하며, 포인트는 관리자 호출(/updatePoints)로만 올라갑니다.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VendorServerStub
{
    public class VendorServer : IDisposable
    {
        private class Account
        {
            public string Id, Password, Hp, Email, Sangho, Name, Hint, HintAnswer, Bigo, UserType;
            public int Points;
        }

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly string _releasesDir;
        private readonly HttpListener _listener = new HttpListener();

        /// <param name="port">127.0.0.1에서 받을 포트</param>
        /// <param name="releasesDir">앱 이름별 폴더에 &lt;버전&gt;.zip(과 릴리스 노트 &lt;버전&gt;.txt)을 둔 폴더</param>
        /// <param name="adminId">관리자 계정 ID (없으면 관리자 없음)</param>
        public VendorServer(int port, string releasesDir, string adminId = null, string adminPassword = null)
        {
            _releasesDir = releasesDir;
            if (!string.IsNullOrEmpty(adminId))
            {
                _accounts[adminId] = new Account { Id = adminId, Password = adminPassword, Name = "관리자", UserType = "admin" };
            }
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); }
                    catch { return; }
                    _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string[] seg = ctx.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                string route = ctx.Request.HttpMethod + " " + seg[0];
                JObject body = new JObject();
                if (ctx.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        body = JObject.Parse(reader.ReadToEnd());
                    }
                }
                lock (_accounts)
                {
                    if (seg[0] == "api" && seg.Length >= 3)
                    {
                        HandleRelease(ctx, seg, body);
                    }
                    else
                    {
                        HandleAccount(ctx, route, seg, body);
                    }
                }
            }
            catch (Exception ex)
            {
                Reply(ctx, 500, new { error = "서버 오류: " + ex.Message });
            }
        }

        private void HandleAccount(HttpListenerContext ctx, string route, string[] seg, JObject body)
        {
            Account account;
            switch (route)
            {
                case "POST register":
                    string id = (string)body["id"], password = (string)body["password"];
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
                    {
                        Reply(ctx, 400, new { error = "아이디와 비밀번호를 입력해 주세요." });
                        return;
                    }
                    if (_accounts.ContainsKey(id))
                    {
                        Reply(ctx, 409, new { error = "이미 사용 중인 아이디입니다." });
                        return;
                    }
                    _accounts[id] = new Account
                    {
                        Id = id, Password = password, Hp = (string)body["hp"], Email = (string)body["email"],
                        Sangho = (string)body["sangho"], Name = (string)body["name"], Hint = (string)body["hint"],
                        HintAnswer = (string)body["hintAnswer"], Bigo = (string)body["bigo"], UserType = "user", Points = 0
                    };
                    Reply(ctx, 201, new { message = "회원가입이 완료되었습니다." });
                    return;

                case "POST login":
                    account = Find((string)body["id"]);
                    if (account == null || account.Password != (string)body["password"])
                    {
                        Reply(ctx, 401, new { error = "아이디 또는 비밀번호가 올바르지 않습니다." });
                        return;
                    }
                    Reply(ctx, 200, new { message = "로그인 성공", userType = account.UserType, name = account.Name, id = account.Id });
                    return;

                case "GET getUserPoints":
                    account = Find(seg.Length > 1 ? seg[1] : null);
                    if (account == null)
                    {
                        Reply(ctx, 404, new { success = false, error = "사용자를 찾을 수 없습니다." });
                        return;
                    }
                    Reply(ctx, 200, new { success = true, user = new { id = account.Id, points = account.Points, name = account.Name, userType = account.UserType } });
                    return;

                case "POST deductPoint":
                    account = Find((string)body["id"]);
                    int amount = (int)body["amount"];
                    if (account == null)
                    {
                        Reply(ctx, 404, new { error = "사용자를 찾을 수 없습니다." });
                        return;
                    }
                    if (amount > account.Points)
                    {
                        Reply(ctx, 400, new { error = "포인트가 부족합니다." });
                        return;
                    }
                    account.Points -= amount;
                    Reply(ctx, 200, new { success = true, message = "포인트가 차감되었습니다.", deductedAmount = amount, currentPoints = account.Points });
                    return;

                case "POST updatePoints":
                    Account admin = Find((string)body["adminId"]);
                    if (admin == null || admin.UserType != "admin" || admin.Password != (string)body["adminPassword"])
                    {
                        Reply(ctx, 403, new { error = "관리자 인증에 실패했습니다." });
                        return;
                    }
                    account = Find((string)body["userId"]);
                    if (account == null)
                    {
                        Reply(ctx, 404, new { error = "사용자를 찾을 수 없습니다." });
                        return;
                    }
                    account.Points = (int)body["points"];
                    Reply(ctx, 200, new { success = true, message = "포인트가 변경되었습니다.", points = account.Points });
                    return;

                case "POST get-password-hint":
                    account = FindByEmail((string)body["email"]);
                    if (account == null)
                    {
                        Reply(ctx, 404, new { error = "등록된 이메일이 없습니다." });
                        return;
                    }
                    Reply(ctx, 200, new { hint = account.Hint, message = "비밀번호 힌트입니다." });
                    return;

                case "POST verify-hint-answer":
                    account = FindByEmail((string)body["email"]);
                    if (account == null || account.HintAnswer != (string)body["hintAnswer"])
                    {
                        Reply(ctx, 400, new { error = "힌트 답변이 올바르지 않습니다." });
                        return;
                    }
                    account.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
                    Reply(ctx, 200, new { success = true, message = "임시 비밀번호는 " + account.Password + " 입니다. 로그인 후 변경해 주세요." });
                    return;

                case "PUT changeMyPassword":
                    account = Find((string)body["id"]);
                    if (account == null || account.Password != (string)body["currentPassword"])
                    {
                        Reply(ctx, 401, new { success = false, error = "현재 비밀번호가 올바르지 않습니다." });
                        return;
                    }
                    account.Password = (string)body["newPassword"];
                    Reply(ctx, 200, new { success = true, message = "비밀번호가 변경되었습니다." });
                    return;

                case "POST logout":
                    Reply(ctx, 200, new { success = true, message = "로그아웃되었습니다." });
                    return;
            }
            Reply(ctx, 404, new { error = "없는 경로입니다." });
        }

        private Account Find(string id)
        {
            return id != null && _accounts.TryGetValue(id, out var account) ? account : null;
        }

        private Account FindByEmail(string email)
        {
            return _accounts.Values.FirstOrDefault(a => !string.IsNullOrEmpty(email) && a.Email == email);
        }

        /// <summary>/api/{app}/history, /api/{app}/check-update, /api/{app}/download/{fileName}</summary>
        private void HandleRelease(HttpListenerContext ctx, string[] seg, JObject body)
        {
            string appDir = Path.Combine(_releasesDir, Path.GetFileName(seg[1]));
            var versions = (Directory.Exists(appDir) ? Directory.GetFiles(appDir, "*.zip") : new string[0])
                .Select(f => Version.TryParse(Path.GetFileNameWithoutExtension(f), out var v) ? v : null)
                .Where(v => v != null)
                .OrderByDescending(v => v)
                .ToList();
            string route = ctx.Request.HttpMethod + " " + seg[2];

            if (route == "GET history")
            {
                Reply(ctx, 200, new { success = true, data = versions.Select(v => new { version = v.ToString() }) });
                return;
            }
            if (route == "POST check-update")
            {
                Version latest = versions.FirstOrDefault();
                bool needsUpdate = latest != null && latest > new Version((string)body["currentVersion"]);
                object updateInfo = null;
                if (latest != null)
                {
                    string zipPath = Path.Combine(appDir, latest + ".zip");
                    string notesPath = Path.Combine(appDir, latest + ".txt");
                    string checksum;
                    using (var sha = SHA256.Create())
                    using (var fs = File.OpenRead(zipPath))
                    {
                        checksum = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
                    }
                    updateInfo = new
                    {
                        version = latest.ToString(),
                        fileName = latest + ".zip",
                        checksum,
                        releaseNotes = File.Exists(notesPath) ? File.ReadAllText(notesPath) : "",
                        isZipFile = true
                    };
                }
                Reply(ctx, 200, new { success = true, needsUpdate, latestVersion = latest?.ToString(), updateInfo });
                return;
            }
            if (route == "GET download" && seg.Length > 3 && File.Exists(Path.Combine(appDir, Path.GetFileName(seg[3]))))
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(appDir, Path.GetFileName(seg[3])));
                ctx.Response.ContentType = "application/zip";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return;
            }
            Reply(ctx, 404, new { success = false, error = "릴리스를 찾을 수 없습니다." });
        }

        private static void Reply(HttpListenerContext ctx, int status, object value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>사용법: VendorServerStub.exe &lt;포트&gt; &lt;releases 폴더&gt; [관리자ID 관리자비밀번호]</summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("사용법: VendorServerStub.exe <포트> <releases 폴더> [관리자ID 관리자비밀번호]");
                return;
            }
            using (var server = new VendorServer(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null))
            {
                server.Start();
                Console.WriteLine($"공급사 서버 대역 실행 중: http://127.0.0.1:{args[0]} (종료: Ctrl+C)");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
