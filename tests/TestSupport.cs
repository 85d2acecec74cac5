/*
 * Ui runs every test body on one STA thread with a WinForms synchronization context and opens
 * Form1 with the configured server address. Dialogs answers modal message boxes and save dialogs
 * from a timer on that thread. TestServer starts a VendorServer on a free loopback port, makes
 * accounts and writes release zips. Viewer puts a logging xdg-open script first on PATH, and Pdfs
 * builds and reads PDFs with PDFsharp. The ServerUrl setting, ApiService.ServerBaseUrl, PATH and
 * the single UI thread are shared process state, so the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using VendorServerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDF_Overlay.Tests
{
    /// <summary>
    /// 테스트 본문을 WinForms 동기화 컨텍스트가 있는 전용 UI 스레드에서 실행하고, Form1을 Program처럼 띄웁니다.
    /// </summary>
    internal static class Ui
    {
        public const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Mono의 WinForms는 처음 쓴 스레드에서만 메시지를 처리하므로, 모든 UI 테스트가 한 스레드를 씁니다.</summary>
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        /// <summary>
        /// Starts the UI thread the first time Ui is used. The thread runs queued actions in order
        /// and blocks while the queue is empty. It is a background thread, so it does not keep the
        /// test process alive.
        /// </summary>
        static Ui()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var work in Work.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            // The apartment can only be set before Start. WinForms expects STA for dialogs and
            // drag-and-drop.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Queues body and blocks until the UI thread has run it, then rethrows any exception on
        /// the caller's thread; ExceptionDispatchInfo keeps the original stack trace. Calling Run
        /// from inside a Run body waits forever, because the only UI thread is busy with the outer
        /// body.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>메시지를 처리하며 조건을 기다립니다. 시간 제한은 멈춤을 막기 위한 것일 뿐입니다.</summary>
        public static void PumpUntil(Func<bool> done)
        {
            // DoEvents lets timers, async continuations and window messages on this thread make
            // progress while the condition is polled every 5 ms.
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed > TimeSpan.FromMinutes(2)) throw new TimeoutException("UI 조건을 기다리다 시간 초과");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>UI 스레드에서 비동기 호출을 막힘 없이 끝냅니다.</summary>
        public static T Await<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>
        /// Finds the settings type by name and reads its static Default property. StartForm and the
        /// tests reach ServerUrl only through here.
        /// </summary>
        public static ApplicationSettingsBase Settings =>
            (ApplicationSettingsBase)typeof(Form1).Assembly.GetType("PDF_Overlay.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>Program.Main과 같이 서버 주소를 설정에서 가져와 Form1을 띄우고, 포인트 조회가 끝날 때까지 기다립니다.</summary>
        public static Form1 StartForm(string userId)
        {
            // Copies the setting first, so a test that changes ServerUrl before calling StartForm
            // sends the form's lookup to that address.
            ApiService.ServerBaseUrl = (string)Settings["ServerUrl"];
            var form = new Form1(userId);
            form.Show();
            // The pending text is expected to change whether the lookup succeeds or fails, so the
            // form is returned with its labels settled.
            PumpUntil(() => Find<Label>(form, "lblPoint").Text != "포인트: 조회 중...");
            return form;
        }

        /// <summary>
        /// Searches nested controls as well. Single throws when no control or more than one control
        /// has the name.
        /// </summary>
        public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

        public static DataGridView Grid(Form1 form) => Find<DataGridView>(form, "dgvOverlays");

        /// <summary>컨트롤의 protected On... 메서드로 이벤트를 일으킵니다(사용자 입력과 같은 경로).</summary>
        public static void Raise(Control control, string onMethod, EventArgs e)
        {
            // Finds the method by name and the runtime type of e, so DragEventArgs selects
            // OnDragDrop. Invoking it runs the control's handlers as real input would.
            control.GetType().GetMethod(onMethod, AnyInstance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        public static void Drop(Control target, params string[] files)
        {
            Raise(target, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        public static void Select(DataGridView grid, params int[] rows)
        {
            // Setting CurrentCell can change the selection, so the selection is cleared first and
            // the rows are marked after it. rows[0] becomes the current row, and an empty array
            // throws.
            grid.ClearSelection();
            grid.CurrentCell = grid.Rows[rows[0]].Cells[0];
            foreach (int r in rows) grid.Rows[r].Selected = true;
        }

        public static string[] Column(DataGridView grid, string column) =>
            grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column].Value?.ToString()).ToArray();
    }

    /// <summary>
    /// 테스트 중 뜨는 MessageBox와 파일 저장 창에 답하고, 메시지 본문을 기록합니다.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        private readonly Func<string, DialogResult> _answer;
        private readonly string _savePath;
        /// <summary>
        /// A modal form can stay open across several 20 ms ticks; this set keeps it from being
        /// answered twice.
        /// </summary>
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        /// <summary>
        /// A WinForms timer ticks on the thread that created it. A Dialogs made inside Ui.Run
        /// therefore ticks on the UI thread, including inside a modal dialog's own message loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 20 };

        /// <param name="savePath">파일 저장 창에 넣을 경로 (null이면 취소)</param>
        /// <param name="answer">메시지 본문에 대한 답 (기본: OK)</param>
        public Dialogs(string savePath = null, Func<string, DialogResult> answer = null)
        {
            _savePath = savePath;
            _answer = answer ?? (text => DialogResult.OK);
            _timer.Tick += (s, e) => AnswerOpenDialogs();
            _timer.Start();
        }

        public string Last => Messages.LastOrDefault() ?? "";

        private void AnswerOpenDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // The main form is not modal, so only open dialogs pass this check.
                if (!form.Visible || !form.Modal || _answered.Contains(form)) continue;
                _answered.Add(form);
                // A form with a msgbox_text field is treated as a message box. Setting
                // DialogResult on a modal form closes it with that result.
                var text = form.GetType().GetField("msgbox_text", Ui.AnyInstance);
                if (text != null)
                {
                    string message = (string)text.GetValue(form);
                    Messages.Add(message);
                    form.DialogResult = _answer(message);
                    continue;
                }
                var dialog = (FileDialog)form.GetType().GetField("owner", Ui.AnyInstance).GetValue(form);
                if (_savePath == null)
                {
                    form.DialogResult = DialogResult.Cancel;
                    continue;
                }
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Ui.AnyInstance).GetValue(dialog)).Text = _savePath;
                // With the path typed into the dialog's file name box, the Save button's handler
                // is invoked as if it were clicked.
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", Ui.AnyInstance).Invoke(dialog, new object[] { null, EventArgs.Empty });
            }
        }

        public void Dispose() => _timer.Dispose();
    }

    /// <summary>
    /// 테스트가 직접 띄우는 공급사 서버 대역(127.0.0.1의 빈 포트)과 그 releases 폴더.
    /// Form1의 ServerUrl 설정도 이 주소로 돌립니다.
    /// </summary>
    internal static class TestServer
    {
        public const string AdminId = "admin";
        public const string AdminPassword = "admin-pw";
        /// <summary>
        /// Static field initializers run before the static constructor body, so this folder exists
        /// when the server is created.
        /// </summary>
        public static readonly string Releases = Temp.NewDir();
        public static readonly string Url;

        /// <summary>
        /// The first use of TestServer starts the server once for the whole run. The address goes
        /// both to the ServerUrl setting and to ApiService, so forms and direct calls both reach
        /// it.
        /// </summary>
        static TestServer()
        {
            int port = FreePort();
            new VendorServer(port, Releases, AdminId, AdminPassword).Start();
            Url = "http://127.0.0.1:" + port;
            Ui.Settings["ServerUrl"] = Url;
            ApiService.ServerBaseUrl = Url;
        }

        /// <summary>
        /// Port 0 makes the OS pick a free loopback port. The listener stops at once, so the port
        /// is only known to have been free at that moment.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>새 계정을 만들고, 포인트가 주어지면 관리자 호출로 충전합니다.</summary>
        public static string NewUser(int points = 0, string email = null)
        {
            // "user" plus eight hex digits, e.g. user3f2a9c1b, so each call registers a new id.
            string id = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Ui.Await lets this run inside a Ui.Run body as well as on an ordinary test thread.
            Assert.True(Ui.Await(() => ApiService.RegisterAsync(id, "pw", "010-0000-0000", email ?? id + "@test.kr", "상호", "홍길동", "고향", "서울", "")).success);
            // New accounts start at 0 points, so a positive amount is set through the admin call,
            // and zero leaves 0.
            if (points > 0) Assert.True(Ui.Await(() => ApiService.UpdatePointsAsync(id, points, AdminId, AdminPassword)).success);
            return id;
        }

        public static int Points(string id) => Ui.Await(() => ApiService.GetUserPointsAsync(id)).User.Points;

        /// <summary>releases/&lt;app&gt;/&lt;version&gt;.zip 으로 릴리스를 올립니다.</summary>
        public static string Publish(string app, string version, Dictionary<string, string> files)
        {
            // The server lists only zips whose names parse as System.Version.
            string dir = Directory.CreateDirectory(Path.Combine(Releases, app)).FullName;
            string zip = Path.Combine(dir, version + ".zip");
            // Create mode fails when the zip already exists, so each version can be published only
            // once per app folder.
            using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(file.Key).Open()))
                        writer.Write(file.Value);
                }
            }
            return zip;
        }
    }

    internal static class Temp
    {
        public static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdfov_" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// 시스템 뷰어·브라우저(xdg-open) 대신 넘겨받은 인수를 기록하는 대역을 PATH 앞에 둡니다.
    /// </summary>
    internal static class Viewer
    {
        private static readonly string Log;

        static Viewer()
        {
            string dir = Temp.NewDir();
            Log = Path.Combine(dir, "opened.log");
            string script = Path.Combine(dir, "xdg-open");
            File.WriteAllText(script, "#!/bin/sh\necho \"$1\" >> '" + Log + "'\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            // Processes started by name after this find the script before the system xdg-open. The
            // change applies only to this process and its children.
            Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Call this before the action under test: LastOpened is satisfied by any line already in
        /// the log. File.Delete does nothing when the log is missing.
        /// </summary>
        public static void Clear() => File.Delete(Log);

        /// <summary>뷰어가 받은 마지막 인수를 기다려 돌려줍니다.</summary>
        public static string LastOpened()
        {
            Ui.PumpUntil(() => File.Exists(Log) && File.ReadAllText(Log).Trim().Length > 0);
            return File.ReadAllLines(Log).Last();
        }
    }

    /// <summary>PDFsharp로 테스트용 PDF를 만들고 읽습니다.</summary>
    internal static class Pdfs
    {
        /// <summary>페이지마다 폭이 다른(400+쪽번호 pt) PDF를 만듭니다. 어느 쪽인지 폭으로 알 수 있습니다.</summary>
        public static string Make(int pages, string dir = null, string name = null)
        {
            string path = Path.Combine(dir ?? Temp.NewDir(), (name ?? "doc" + pages) + ".pdf");
            using (var doc = new PdfDocument())
            {
                for (int i = 1; i <= pages; i++)
                {
                    var page = doc.AddPage();
                    // Page i is 400 + i points wide, e.g. 401, 402 and 403 for three pages, so
                    // Widths shows which source page ended up where.
                    page.Width = XUnit.FromPoint(400 + i);
                    page.Height = XUnit.FromPoint(600);
                    using (var gfx = XGraphics.FromPdfPage(page))
                        gfx.DrawRectangle(XBrushes.Gray, 10 * i, 10, 50, 50);
                }
                doc.Save(path);
            }
            return path;
        }

        /// <summary>쪽마다 그려진 PDF 폼(XObject) 수: 베이스 1개 + 그 위에 그린 오버레이 쪽 수.</summary>
        public static int[] DrawnForms(string path)
        {
            using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                // Pages without /XObject resources count as 0.
                return doc.Pages.Cast<PdfPage>().Select(p => p.Resources.Elements.GetDictionary("/XObject")?.Elements.Count ?? 0).ToArray();
            }
        }

        public static double[] Widths(string path)
        {
            using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                return doc.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)).ToArray();
            }
        }
    }
}
