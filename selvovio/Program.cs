/*
 * Runs a small update window from the command line. Main needs exactly three arguments (app name,
 * current version, executable path), builds an Updater with the ServerUrl app setting, and shows
 * UpdateForm until it closes. UpdateForm starts the update once it is visible, relays the
 * Updater's status and overall-progress events to a label and a progress bar, and asks the user to
 * confirm the offered version. It then reports success, the last status text or the error, and
 * closes itself.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace selvovio
{
    internal static class Program
    {
        /// <summary>
        /// 사용법: update.exe "앱 이름" "현재 버전" "실행 파일 경로"
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Any other argument count only shows the usage text and exits. No Updater is created.
            if (args.Length != 3)
            {
                MessageBox.Show("사용법: update.exe \"앱 이름\" \"현재 버전\" \"실행 파일 경로\"", "업데이트", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // A missing or blank ServerUrl setting makes the Updater constructor throw here,
            // before any window appears. The using block disposes the Updater only after
            // Application.Run returns, that is, after the form has closed.
            using (var updater = new Updater(ConfigurationManager.AppSettings["ServerUrl"], args[0], args[1], args[2]))
            {
                Application.Run(new UpdateForm(updater));
            }
        }
    }

    /// <summary>
    /// 업데이트 진행 상태와 진행률을 보여주는 창
    /// </summary>
    internal class UpdateForm : Form
    {
        private readonly Updater _updater;
        private readonly Label lblStatus = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ProgressBar prgOverall = new ProgressBar { Dock = DockStyle.Top, Height = 24 };

        public UpdateForm(Updater updater)
        {
            _updater = updater;
            Text = "업데이트";
            ClientSize = new Size(420, 72);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(prgOverall);
            Controls.Add(lblStatus);
            // Starting in Shown lets the window paint before the first status arrives.
            // RunUpdateAsync catches its own exceptions, so none escape this async handler.
            Shown += async (s, e) => await RunUpdateAsync();
        }

        private void OnUi(Action action)
        {
            // Updater raises events from the pool thread that applies files, so those calls are
            // queued to the UI thread with BeginInvoke instead of touching the controls directly.
            if (InvokeRequired) BeginInvoke(action);
            else action();
        }

        private bool ConfirmUpdate(UpdateInfo info)
        {
            return MessageBox.Show(this,
                "새 버전 " + info.version + "(으)로 업데이트하시겠습니까?\n\n" + info.releaseNotes,
                "업데이트 확인",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes;
        }

        private async Task RunUpdateAsync()
        {
            // Updater clamps overall progress to 0..100, which matches the progress bar's default
            // range.
            _updater.StatusChanged += msg => OnUi(() => lblStatus.Text = msg);
            _updater.OverallProgressChanged += value => OnUi(() => prgOverall.Value = value);
            try
            {
                bool updated = await _updater.CheckAndUpdateAsync(ConfirmUpdate);
                // When nothing was applied (already up to date, invalid response, user declined),
                // the label's last status text serves as the message.
                MessageBox.Show(this, updated ? "업데이트가 완료되었습니다." : lblStatus.Text, "업데이트", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "업데이트 중 오류가 발생했습니다.\n\n" + ex.Message, "업데이트 오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The form closes in every case, which ends Application.Run in Main.
            Close();
        }
    }
}
