/*
 * Drives Form1 in xUnit facts the way a user would: it drops PDFs made by Pdfs.Make onto the base
 * panel or the grid, presses buttons, and raises the grid's protected mouse and key handlers
 * through Ui.Raise. It then checks control values, grid columns, captured dialog text, written
 * files and the paths handed to Viewer. Every fact runs inside Ui.Run and disposes its form, and
 * Dialogs captures message boxes. Merge is the shared path for overlay runs against TestServer,
 * whose point balances are read before and after. The settings fact resets the shared settings in
 * finally, so later facts start from defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PDF_Overlay.Tests
{
    /// <summary>작업 2-11, 13: 띄운 Form1의 컨트롤과 이벤트를 사용자처럼 다룹니다.</summary>
    public class FormJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so every fact gets its own temp directory and
        /// repeated names like "a" or "base" never collide.
        /// </summary>
        private readonly string _dir = Temp.NewDir();

        private static T Get<T>(Form1 form, string name) where T : Control => Ui.Find<T>(form, name);

        private static void Click(Form1 form, string button) => Get<Button>(form, button).PerformClick();

        /// <summary>행의 모아찍기 칸(행 -1은 머리글)을 마우스로 누릅니다. Mono에서 행 칸은 현재 칸이 된 뒤의 클릭으로 바뀝니다.</summary>
        private static void ClickTwoUp(DataGridView grid, int row)
        {
            // The header (row -1) is hit 8 pixels in from its left edge, while a row cell is hit
            // at its center.
            int column = grid.Columns["colTwoUpPerFile"].Index;
            var cell = grid.GetCellDisplayRectangle(column, row, false);
            var at = new MouseEventArgs(MouseButtons.Left, 1, cell.Left + (row < 0 ? 8 : cell.Width / 2), cell.Top + cell.Height / 2, 0);
            // && binds tighter than ||, so this reads as header OR (current row and column match).
            // With no current cell, the ?. comparison is false and ColumnIndex is never read.
            bool isCurrent = row < 0 || grid.CurrentCell?.RowIndex == row && grid.CurrentCell.ColumnIndex == column;
            // The header and an already-current cell get one round. Any other row gets two: the
            // first makes the cell current and the second toggles it.
            for (int clicks = isCurrent ? 1 : 2; clicks > 0; clicks--)
            {
                // Each round raises down, up and click in the order a real press produces.
                Ui.Raise(grid, "OnMouseDown", at);
                Ui.Raise(grid, "OnMouseUp", at);
                Ui.Raise(grid, "OnMouseClick", at);
            }
        }

        /// <summary>행을 마우스로 누릅니다. Mono는 위쪽 행을 누르면 SelectionChanged를 두 번(옛 행과 함께, 다음엔 홀로) 일으킵니다.</summary>
        private static void ClickRow(DataGridView grid, int row)
        {
            // Aims at the file-name cell, so the press selects the row without touching its two-up
            // checkbox. No click event is raised, only down and up.
            var cell = grid.GetCellDisplayRectangle(grid.Columns["colFileName"].Index, row, false);
            var at = new MouseEventArgs(MouseButtons.Left, 1, cell.Left + cell.Width / 2, cell.Top + cell.Height / 2, 0);
            Ui.Raise(grid, "OnMouseDown", at);
            Ui.Raise(grid, "OnMouseUp", at);
        }

        [Fact]
        public void BasePdf_DroppedShowsNameAndPages_EnablesButtons_NonPdfIgnored()
        {
            // A text file stands in for a wrong drop onto the base panel; the later assertion
            // shows the label keeps the earlier base.
            string note = Path.Combine(_dir, "note.txt");
            File.WriteAllText(note, "PDF 아님");
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    var panel = Get<Panel>(form, "panelBase");
                    // An overlay is dropped before any base exists, and Merge must stay disabled
                    // until a base is set.
                    Ui.Drop(Ui.Grid(form), Pdfs.Make(1, _dir, "overlay"));
                    Assert.False(Get<Button>(form, "btnMerge").Enabled);

                    Ui.Drop(panel, Pdfs.Make(4, _dir, "base"));
                    // The label shows the file name followed by the page count read from the PDF.
                    Assert.Equal("base.pdf (4페이지)", Get<Label>(form, "lblBase").Text);
                    Assert.True(Get<Button>(form, "btnMerge").Enabled);
                    Assert.True(Get<Button>(form, "btnPreview").Enabled);

                    Ui.Drop(panel, note);
                    Assert.Equal("base.pdf (4페이지)", Get<Label>(form, "lblBase").Text);
                }
            });
        }

        [Fact]
        public void Overlays_DroppedTogether_StartPagesFollowPageCounts()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    Ui.Drop(Get<Panel>(form, "panelBase"), Pdfs.Make(10, _dir, "base"));
                    // Both overlays arrive in one drop. Start pages are chained: a starts at 1,
                    // and b starts at 1 + 2 pages = 3.
                    Ui.Drop(Ui.Grid(form), Pdfs.Make(2, _dir, "a"), Pdfs.Make(3, _dir, "b"));
                    Assert.Equal(new[] { "a.pdf", "b.pdf" }, Ui.Column(Ui.Grid(form), "colFileName"));
                    Assert.Equal(new[] { "1", "3" }, Ui.Column(Ui.Grid(form), "colStartPage"));
                }
            });
        }

        [Fact]
        public void Settings_FollowTheSelectedRow_ChangesLandOnItOnly()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    var grid = Ui.Grid(form);
                    var top = Get<NumericUpDown>(form, "nudNupMarginTop");
                    var ratio = Get<CheckBox>(form, "chkRatio");
                    var anchor = Get<ComboBox>(form, "cmbAnchor");
                    // The default top margin is captured before any row exists, so later checks
                    // can compare against it.
                    decimal defaultTop = top.Value;
                    Ui.Drop(grid, Pdfs.Make(1, _dir, "a"), Pdfs.Make(1, _dir, "b"));

                    // With row 0 selected, the margin, ratio and anchor changes below are stored
                    // for row 0 only.
                    ClickRow(grid, 0);
                    top.Value = 7;
                    ratio.Checked = !ratio.Checked;
                    anchor.SelectedIndex = 0;

                    ClickRow(grid, 1);
                    // Row 1 still shows the defaults: the margin, ratio off and anchor index 1.
                    Assert.Equal((defaultTop, false, 1), (top.Value, ratio.Checked, anchor.SelectedIndex));

                    ClickRow(grid, 0);
                    // Going back to row 0 restores its own values. Ratio is true because its
                    // default is false and it was toggled.
                    Assert.Equal((7m, true, 0), (top.Value, ratio.Checked, anchor.SelectedIndex));

                    ClickRow(grid, 1);
                    Assert.Equal((defaultTop, false, 1), (top.Value, ratio.Checked, anchor.SelectedIndex));
                }
            });
        }

        [Fact]
        public void Rows_MoveUpAndDown_DeleteRemovesSelected()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    var grid = Ui.Grid(form);
                    Ui.Drop(grid, Pdfs.Make(1, _dir, "a"), Pdfs.Make(1, _dir, "b"), Pdfs.Make(1, _dir, "c"));

                    // After the drop the last row, c, is selected, so Move Up swaps it with b. The
                    // selection follows c, which is why the next two moves cancel out.
                    Click(form, "btnMoveUp");
                    Assert.Equal(new[] { "a.pdf", "c.pdf", "b.pdf" }, Ui.Column(grid, "colFileName"));
                    Click(form, "btnMoveUp");
                    Click(form, "btnMoveDown");
                    Assert.Equal(new[] { "a.pdf", "c.pdf", "b.pdf" }, Ui.Column(grid, "colFileName"));

                    // Rows 0 and 2 (a and b) are selected. Delete leaves only c, which sat between
                    // them.
                    Ui.Select(grid, 0, 2);
                    Ui.Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                    Assert.Equal(new[] { "c.pdf" }, Ui.Column(grid, "colFileName"));
                }
            });
        }

        [Fact]
        public void PageCount_FillsPagesAndBasePagesNeeded_NoticeWhenEmpty()
        {
            string gone = Pdfs.Make(1, _dir, "gone");
            string broken = Path.Combine(_dir, "broken.pdf");
            File.WriteAllText(broken, "PDF 아님");
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                using (var dialogs = new Dialogs())
                {
                    // With an empty list, the count button only shows a notice.
                    Click(form, "btn_calcBlankPage");
                    Ui.PumpUntil(() => dialogs.Messages.Count == 1);
                    Assert.Equal("오버레이할 파일을 목록에 추가한 뒤 눌러 주세요.", dialogs.Last);

                    var grid = Ui.Grid(form);
                    // Row 0 is made two-up. Then gone is deleted after it was added, and broken
                    // was never a PDF.
                    Ui.Drop(grid, Pdfs.Make(3, _dir, "two-up"), Pdfs.Make(3, _dir, "plain"), gone, broken);
                    ClickTwoUp(grid, 0);
                    File.Delete(gone);
                    Click(form, "btn_calcBlankPage");
                    // Missing files show "-" and unreadable ones show "?".
                    Assert.Equal(new[] { "3", "3", "-", "?" }, Ui.Column(grid, "colOverlayPageCount"));
                    // Two-up needs ceil(3 / 2) = 2 base pages for 3 overlay pages, while the plain
                    // row needs 3.
                    Assert.Equal(new[] { "2", "3", "-", "?" }, Ui.Column(grid, "colBasePagesNeeded"));
                }
            });
        }

        [Fact]
        public void TwoUpHeader_TogglesEveryRow()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    var grid = Ui.Grid(form);
                    Ui.Drop(grid, Pdfs.Make(1, _dir, "a"), Pdfs.Make(1, _dir, "b"));
                    // Row 1 alone is toggled, which leaves a mixed column for the header test.
                    ClickTwoUp(grid, 1);
                    Assert.Equal(new[] { "False", "True" }, Ui.Column(grid, "colTwoUpPerFile"));

                    // A header click on a mixed column sets every row; the next click clears them
                    // all.
                    ClickTwoUp(grid, -1);
                    Assert.Equal(new[] { "True", "True" }, Ui.Column(grid, "colTwoUpPerFile"));
                    ClickTwoUp(grid, -1);
                    Assert.Equal(new[] { "False", "False" }, Ui.Column(grid, "colTwoUpPerFile"));
                }
            });
        }

        [Fact]
        public void Preview_WritesBasePageAtStartPageWithOverlay_RefusesStartPastEnd()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                using (var dialogs = new Dialogs())
                {
                    var grid = Ui.Grid(form);
                    Ui.Drop(Get<Panel>(form, "panelBase"), Pdfs.Make(5, _dir, "base"));
                    Ui.Drop(grid, Pdfs.Make(2, _dir, "overlay"));
                    // The start page is typed straight into the cell, with no editing events.
                    grid.Rows[0].Cells["colStartPage"].Value = "3";
                    Viewer.Clear();
                    Click(form, "btnPreview");
                    // The preview is a temp file opened in the viewer. It holds only base page 3
                    // with its overlay drawn, so it has one page and two forms.
                    string preview = Viewer.LastOpened();
                    Assert.StartsWith(Path.GetTempPath(), preview);
                    Assert.Equal(new[] { 403.0 }, Pdfs.Widths(preview));
                    Assert.Equal(new[] { 2 }, Pdfs.DrawnForms(preview));

                    // Page 6 is past the end of the 5-page base, so the preview is refused with a
                    // notice.
                    grid.Rows[0].Cells["colStartPage"].Value = "6";
                    Click(form, "btnPreview");
                    Ui.PumpUntil(() => dialogs.Messages.Count == 1);
                    Assert.Equal("선택한 오버레이의 시작페이지가 베이스 PDF 범위를 벗어났습니다.", dialogs.Last);
                }
            });
        }

        /// <summary>베이스 10쪽 위에 a(2쪽, 1쪽부터)와 b(3쪽, 3쪽부터)를 올리고 오버레이를 누릅니다. 끝에 뜬 메시지를 돌려줍니다.</summary>
        private string Merge(string userId, bool twoUpB, string output, Action<Form1> before = null, Action<Form1> after = null)
        {
            // The message is caught inside the Ui.Run closure and returned once the form is
            // disposed.
            string message = null;
            Ui.Run(() =>
            {
                // A null userId starts the form with no login.
                using (var form = Ui.StartForm(userId))
                using (var dialogs = new Dialogs(output))
                {
                    Ui.Drop(Get<Panel>(form, "panelBase"), Pdfs.Make(10, _dir, "base"));
                    Ui.Drop(Ui.Grid(form), Pdfs.Make(2, _dir, "a"), Pdfs.Make(3, _dir, "b"));
                    // The before hook runs after both drops and before the optional two-up click
                    // on b, so it can change settings or the server address.
                    before?.Invoke(form);
                    if (twoUpB) ClickTwoUp(Ui.Grid(form), 1);
                    Click(form, "btnMerge");
                    // Merge ends by showing exactly one message, whether it succeeds or fails.
                    Ui.PumpUntil(() => dialogs.Messages.Count == 1);
                    message = dialogs.Last;
                    after?.Invoke(form);
                }
            });
            return message;
        }

        [Fact]
        public void Overlay_WithoutIdOrEnoughOrReadablePoints_StopsWithMessageAndWritesNothing()
        {
            string output = Path.Combine(_dir, "out.pdf");
            // Without a user id the run stops before any point check.
            Assert.Equal("로그인 정보가 없어 포인트 차감을 진행할 수 없습니다.", Merge(null, false, output));
            string poor = TestServer.NewUser(4);
            // The run needs 5 points. With 4 on the server it stops, and the balance stays at 4.
            Assert.Equal("포인트가 부족합니다.\n필요: 5 P\n보유: 4 P", Merge(poor, false, output));
            Assert.Equal(4, TestServer.Points(poor));
            // Pointing the static server address at an unused port makes the balance check fail.
            Assert.Equal("현재 포인트를 확인할 수 없어 작업을 중단합니다.",
                Merge(poor, false, output, form => ApiService.ServerBaseUrl = "http://127.0.0.1:" + TestServer.FreePort()));
            // The address is static and shared, so it is put back before other facts run.
            ApiService.ServerBaseUrl = TestServer.Url;
            // None of the three stopped runs wrote the output file.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void Overlay_DrawsPlainAndTwoUpOnTheRightPages_DeductsPoints_OpensResult()
        {
            // The user starts with 8 points. A run costs 5, leaving the 3 checked below.
            string user = TestServer.NewUser(8);
            string output = Path.Combine(_dir, "two-up.pdf");
            Viewer.Clear();
            Assert.Equal("PDF 합치기가 완료되었습니다.\n" + output + "\n\n차감 포인트: 5 P",
                Merge(user, true, output, form =>
                {
                    // Checking this box makes the finished file open in the viewer.
                    Get<CheckBox>(form, "chkFileOpen").Checked = true;
                    ClickRow(Ui.Grid(form), 0);
                    Get<NumericUpDown>(form, "nudNupMarginTop").Value = 7;
                    // Row 1 is selected after row 0's margin is set. The after hook then shows row
                    // 0 kept 7 through the merge.
                    ClickRow(Ui.Grid(form), 1);
                }, form =>
                {
                    ClickRow(Ui.Grid(form), 0);
                    Assert.Equal(7m, Get<NumericUpDown>(form, "nudNupMarginTop").Value);
                }));
            // Each page counts one more than its overlay pages. a's two pages land on pages 1 and
            // 2. Two-up b puts pages 1 and 2 together on page 3 and page 3 on page 4, and pages 5
            // to 10 carry nothing.
            Assert.Equal(new[] { 2, 2, 3, 2, 1, 1, 1, 1, 1, 1 }, Pdfs.DrawnForms(output));
            Assert.Equal(3, TestServer.Points(user));
            Assert.Equal(output, Viewer.LastOpened());
        }

        [Fact]
        public void Reset_PutsPanelAndRowsBackToDefaults()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    var grid = Ui.Grid(form);
                    Ui.Drop(Get<Panel>(form, "panelBase"), Pdfs.Make(10, _dir, "base"));
                    Ui.Drop(grid, Pdfs.Make(2, _dir, "a"), Pdfs.Make(3, _dir, "b"));
                    ClickTwoUp(grid, 0);
                    // Every numeric setting, scale included, is moved off its default to 33.
                    foreach (var name in new[] { "nudNupMarginTop", "nudNupMarginBottom", "nudNupMarginLeft", "nudNupMarginRight", "nudNupGap", "nudOffsetHorizontal", "nudOffsetVertical", "nudScalePercent" })
                        Get<NumericUpDown>(form, name).Value = 33;
                    Get<CheckBox>(form, "chkRatio").Checked = true;
                    Get<CheckBox>(form, "chkDrawLine").Checked = true;
                    Get<ComboBox>(form, "cmbAnchor").SelectedIndex = 0;

                    Click(form, "btnReset");
                    // Reset puts margins, gap and offsets back to 0 and scale back to 100.
                    Assert.All(new[] { "nudNupMarginTop", "nudNupMarginBottom", "nudNupMarginLeft", "nudNupMarginRight", "nudNupGap", "nudOffsetHorizontal", "nudOffsetVertical" },
                        name => Assert.Equal(0, Get<NumericUpDown>(form, name).Value));
                    Assert.Equal(100, Get<NumericUpDown>(form, "nudScalePercent").Value);
                    Assert.Equal((false, false, 1), (Get<CheckBox>(form, "chkRatio").Checked, Get<CheckBox>(form, "chkDrawLine").Checked, Get<ComboBox>(form, "cmbAnchor").SelectedIndex));
                    Assert.Equal(new[] { "False", "False" }, Ui.Column(grid, "colTwoUpPerFile"));
                    // Reset also puts b's start page back from 3 to 1, so reset does not re-chain
                    // the page counts.
                    Assert.Equal(new[] { "1", "1" }, Ui.Column(grid, "colStartPage"));
                    Assert.Equal("   파일: 0/0", Get<Label>(form, "lblPrgFiles").Text);
                }
            });
        }

        [Fact]
        public void Homepage_HandsVendorAddressToBrowser()
        {
            Ui.Run(() =>
            {
                using (var form = Ui.StartForm(null))
                {
                    Viewer.Clear();
                    // Homepage hands a fixed address to the same viewer hook used for opening
                    // files.
                    Click(form, "btnHomepage");
                    Assert.Equal("https://vendor-home.example", Viewer.LastOpened());
                }
            });
        }

        [Fact]
        public void Settings_SavedOnClose_AreBackOnNextStart()
        {
            // The settings object is shared across facts, so finally must restore it even when an
            // assertion fails.
            var settings = Ui.Settings;
            Ui.Run(() =>
            {
                try
                {
                    // This first form is not in a using block. It is closed on purpose, because
                    // closing is what saves the settings.
                    var form = Ui.StartForm(null);
                    Get<CheckBox>(form, "chkDrawLine").Checked = true;
                    Get<CheckBox>(form, "chkRatio").Checked = true;
                    Get<CheckBox>(form, "chkFileOpen").Checked = true;
                    Get<NumericUpDown>(form, "nudNupMarginTop").Value = 11;
                    Get<NumericUpDown>(form, "nudNupMarginBottom").Value = 12;
                    Get<NumericUpDown>(form, "nudNupMarginLeft").Value = 13;
                    Get<NumericUpDown>(form, "nudNupMarginRight").Value = 14;
                    Get<NumericUpDown>(form, "nudNupGap").Value = 6;
                    form.Close();

                    // Reload reads back what closing saved, and the second form starts from those
                    // values.
                    settings.Reload();
                    settings["ServerUrl"] = TestServer.Url;
                    using (form = Ui.StartForm(null))
                    {
                        Assert.Equal((true, true, true), (Get<CheckBox>(form, "chkDrawLine").Checked, Get<CheckBox>(form, "chkRatio").Checked, Get<CheckBox>(form, "chkFileOpen").Checked));
                        Assert.Equal(new[] { 11m, 12m, 13m, 14m, 6m },
                            new[] { "nudNupMarginTop", "nudNupMarginBottom", "nudNupMarginLeft", "nudNupMarginRight", "nudNupGap" }.Select(n => Get<NumericUpDown>(form, n).Value));
                    }
                }
                finally
                {
                    // Reset returns the settings to defaults. ServerUrl is pointed at the test
                    // server again afterwards, so later forms reach it.
                    settings.Reset();
                    settings["ServerUrl"] = TestServer.Url;
                }
            });
        }
    }
}
