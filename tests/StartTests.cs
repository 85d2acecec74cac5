/*
 * Opens Form1 through Ui.StartForm on the shared UI thread and checks the title, the ID label and
 * the point label after the point lookup ends. It covers a user with 1,000 points, no user, and a
 * server address on a port where nothing listens.
 */
using System.Windows.Forms;
using Xunit;

namespace PDF_Overlay.Tests
{
    /// <summary>작업 1: 시작 창의 제목, 사용자 ID와 서버에서 읽은 포인트</summary>
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTitleIdAndPoints_OrDashesWithoutId()
        {
            string id = TestServer.NewUser(1000);
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(id))
                {
                    Assert.Equal("PDF_Overlay ver 1.3.1", form.Text);
                    Assert.Equal("ID: " + id, Ui.Find<Label>(form, "lblUserId").Text);
                    Assert.Equal("포인트: 1,000 P", Ui.Find<Label>(form, "lblPoint").Text);
                }
                using (var form = Ui.StartForm(null))
                {
                    Assert.Equal("ID: -", Ui.Find<Label>(form, "lblUserId").Text);
                    Assert.Equal("포인트: -", Ui.Find<Label>(form, "lblPoint").Text);
                }
            });
        }

        [Fact]
        public void Start_ServerDown_ShowsLookupFailure()
        {
            string id = TestServer.NewUser();
            Ui.Run(() =>
            {
                // FreePort returns a port it has just released, so the form's lookup is expected
                // to fail.
                Ui.Settings["ServerUrl"] = "http://127.0.0.1:" + TestServer.FreePort();
                try
                {
                    using (var form = Ui.StartForm(id))
                    {
                        Assert.Equal("포인트: 조회 실패", Ui.Find<Label>(form, "lblPoint").Text);
                    }
                }
                finally
                {
                    // The setting is process-wide, so it is restored even when an assertion fails.
                    Ui.Settings["ServerUrl"] = TestServer.Url;
                }
            });
        }
    }
}
