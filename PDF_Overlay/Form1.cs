/*
 * Lets the user drop a base PDF and a list of overlay PDFs, set per-file placement (margins, gap,
 * offset, scale, anchor, aspect ratio, border, two-up stacking), then stamp each overlay's pages
 * onto the base pages from its start page into a new PDF, or render a one-page preview. Each grid
 * row keeps its own settings in its Tag as OverlayGridRowData. The shared panel shows the selected
 * row's values, and sync handlers copy panel edits back to rows before selection moves or before
 * preview, merge and close read them. Merging charges one point per overlay page: the server
 * balance is checked before writing and the deduction is made after. Persisted panel values seed
 * the template for newly dropped files.
 */
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace PDF_Overlay
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Used in the window title, in the server version lookup, as the update dialog caption and
        /// as the first argument passed to the updater.
        /// </summary>
        public static readonly string app_name = "PDF_Overlay";
        /// <summary>
        /// Compared against the server's version by CompareVersions and passed to the updater as
        /// the current version.
        /// </summary>
        public static string app_ver => "1.3.1";
        /// <summary>
        /// Null until a base PDF is dropped on panelBase; UpdateMergeButtonState, preview and merge
        /// all check it before doing anything.
        /// </summary>
        string _basePdfPath;
        /// <summary>로그인 사용자 ID. 포인트 조회도 이 ID 사용.</summary>
        private readonly string _loggedInUserId;
        /// <summary>
        /// Null means the balance is unknown (no login ID, lookup failed or threw); merge refuses
        /// to charge points while it is null.
        /// </summary>
        private int? _currentUserPoints;
        /// <summary>
        /// Read from application settings on every access and used only for the latest-version
        /// lookup.
        /// </summary>
        private static string SERVER_URL => Properties.Settings.Default.ServerUrl;

        /// <summary>오버레이 실행 시 파일 인덱스별 설정 패널에 저장</summary>
        private sealed class PerOverlaySettings
        {
            /// <summary>
            /// When true, consecutive overlay pages are stacked two per base page (top and bottom
            /// cells). The grid's checkbox cell is the source of truth; EnsureRowData copies it in,
            /// and templates always hold false.
            /// </summary>
            public bool TwoUpNup { get; set; }
            /// <summary>
            /// Margins and gap are in millimetres and converted with MmToPoint; margins also bound
            /// the single cell when TwoUpNup is off, while Gap is only used for two-up.
            /// </summary>
            public decimal MarginTop { get; set; }
            public decimal MarginBottom { get; set; }
            public decimal MarginLeft { get; set; }
            public decimal MarginRight { get; set; }
            public decimal Gap { get; set; }
            /// <summary>
            /// RatioChecked fits the source page into the cell keeping its aspect ratio instead of
            /// stretching it; DrawLineChecked outlines each drawn overlay with a 0.3 pt line.
            /// </summary>
            public bool RatioChecked { get; set; }
            public bool DrawLineChecked { get; set; }
            /// <summary>
            /// Offsets in millimetres added to the drawing position; drawing uses a top-left
            /// origin, so positive values move the overlay right and down.
            /// </summary>
            public decimal OffsetHorizontal { get; set; }
            public decimal OffsetVertical { get; set; }
            /// <summary>
            /// Percentage applied to the fitted size; GetOverlayTransformParameters floors it at
            /// 10% (0.1), so zero or tiny values never collapse the overlay.
            /// </summary>
            public decimal ScalePercent { get; set; }
            /// <summary>
            /// Index into cmbAnchor: 1 centres the overlay in its cell, any other value pins it to
            /// the cell's top-left corner.
            /// </summary>
            public int AnchorIndex { get; set; }

            /// <summary>
            /// Copies every property into a new object, so a row, the template and a job snapshot
            /// never share one instance and editing one cannot change another.
            /// </summary>
            public PerOverlaySettings Clone()
            {
                return new PerOverlaySettings
                {
                    TwoUpNup = TwoUpNup,
                    MarginTop = MarginTop,
                    MarginBottom = MarginBottom,
                    MarginLeft = MarginLeft,
                    MarginRight = MarginRight,
                    Gap = Gap,
                    RatioChecked = RatioChecked,
                    DrawLineChecked = DrawLineChecked,
                    OffsetHorizontal = OffsetHorizontal,
                    OffsetVertical = OffsetVertical,
                    ScalePercent = ScalePercent,
                    AnchorIndex = AnchorIndex,
                };
            }
        }

        /// <summary>
        /// Stored in DataGridViewRow.Tag. A Tag may also be a bare path string; EnsureRowData turns
        /// that into this type on first use.
        /// </summary>
        private sealed class OverlayGridRowData
        {
            public string Path { get; set; }
            public PerOverlaySettings Settings { get; set; }
        }

        /// <summary>
        /// Template cloned into every newly dropped row. It is loaded from saved settings at
        /// startup, recaptured on close and replaced by the reset button.
        /// </summary>
        private PerOverlaySettings _defaultOverlaySettings = new PerOverlaySettings();
        /// <summary>
        /// Set while code itself writes panel controls, so PerOverlayPanel_ControlChanged and
        /// SelectionChanged do not copy those programmatic values back into rows.
        /// </summary>
        private bool _suppressOverlayPanelSync;
        /// <summary>
        /// Rows whose settings the panel is currently showing; FlushPerOverlayPanelToBoundRows
        /// writes the panel into them before the selection is rebound.
        /// </summary>
        private readonly List<DataGridViewRow> _overlayPanelBoundRows = new List<DataGridViewRow>();

        /// <summary>
        /// Per-job snapshot with the parsed start page and cloned settings, so preview and merge
        /// read fixed values rather than the live grid.
        /// </summary>
        private sealed class OverlayItem
        {
            public string Path { get; set; }
            public int StartPage { get; set; }
            public PerOverlaySettings Settings { get; set; }
        }
        
        /// <summary>
        /// A null ID becomes empty and is then treated as not logged in. InitializeComponent must
        /// run first because InitializeRuntimeUi writes to the designer-created controls.
        /// </summary>
        public Form1(string loggedInUserId)
        {
            InitializeComponent();
            _loggedInUserId = loggedInUserId ?? string.Empty;
            InitializeRuntimeUi();
        }

        /// <summary>
        /// Sets the title, the ID and point labels, the default anchor and empty progress bars;
        /// skipped in the designer, where no runtime state exists.
        /// </summary>
        private void InitializeRuntimeUi()
        {
            if (IsInDesignMode())
            {
                return;
            }

            Text = $"{app_name} ver {app_ver}";
            lblUserId.Text = "ID: " + (string.IsNullOrWhiteSpace(_loggedInUserId) ? "-" : _loggedInUserId);
            lblPoint.Text = "포인트: 조회 중...";
            // Assigning SelectedIndex on an empty combo would throw, so the default is applied
            // only when items exist; index 1 is the centre anchor.
            if (cmbAnchor.Items.Count > 0)
            {
                cmbAnchor.SelectedIndex = 1; // 기본값: 가운데
            }

            // Continuous style so the bars show exact file and page fractions; ResetProgressUI
            // then shows them empty.
            prgOverlayFiles.Style = ProgressBarStyle.Continuous;
            prgOverlayPages.Style = ProgressBarStyle.Continuous;
            ResetProgressUI();
        }

        private bool IsInDesignMode()
        {
            // LicenseManager reports design time during construction, when DesignMode is not yet
            // reliable; DesignMode covers the later calls.
            return LicenseManager.UsageMode == LicenseUsageMode.Designtime || DesignMode;
        }

        /// <summary>
        /// Order matters: persisted values go into the panel before the change handlers are wired,
        /// so loading does not write into rows. The point lookup comes last because it awaits the
        /// network.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            if (IsInDesignMode())
            {
                return;
            }
            LoadPersistedTwoUpAndMergeUiSettings();
            WireOverlayPanelSyncHandlers();
            await RefreshUserPointAsync();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (IsInDesignMode())
            {
                return;
            }
            // Saving here makes the last used panel values the template for the next run.
            SavePersistedTwoUpAndMergeUiSettings();
        }

        /// <summary>
        /// 프로그램 종료 시 Settings에 보관된 값으로 UI·기본 설정 초기화.
        /// </summary>
        private void LoadPersistedTwoUpAndMergeUiSettings()
        {
            var s = PDF_Overlay.Properties.Settings.Default;
            chkDrawLine.Checked = s.TwoUpDrawLineChecked;
            chkRatio.Checked = s.TwoUpRatioChecked;
            chkFileOpen.Checked = s.OpenPdfAfterMergeChecked;
            // Stored values may lie outside the control's range, and assigning an out-of-range
            // Value throws; clamping keeps startup working after ranges change.
            nudNupMarginTop.Value = ClampToNumericUpDown(nudNupMarginTop, s.NupMarginTop);
            nudNupMarginBottom.Value = ClampToNumericUpDown(nudNupMarginBottom, s.NupMarginBottom);
            nudNupMarginLeft.Value = ClampToNumericUpDown(nudNupMarginLeft, s.NupMarginLeft);
            nudNupMarginRight.Value = ClampToNumericUpDown(nudNupMarginRight, s.NupMarginRight);
            nudNupGap.Value = ClampToNumericUpDown(nudNupGap, s.NupGap);
            // Only margins, gap, ratio and border are persisted, so the template's offsets, scale
            // and anchor come from the controls' defaults (0, 0, 100% and centre).
            _defaultOverlaySettings = CapturePerOverlaySettingsFromPanelForTemplate();
        }

        /// <summary>
        /// Chooses which values become the new template, then persists part of them. The selected
        /// row wins if there is one; otherwise the panel is used.
        /// </summary>
        private void SavePersistedTwoUpAndMergeUiSettings()
        {
            // Both flushes write the same panel values, first into the rows bound at the last
            // selection change and then into the current selection, so no pending edit is lost
            // before the template is read.
            FlushPerOverlayPanelToBoundRows();
            FlushPerOverlayPanelToCurrentSelection();
            if (TryGetSelectedOverlayRow(out var sel))
            {
                var dr = EnsureRowData(sel);
                dr.Settings = CapturePerOverlaySettingsFromRow(sel);
                _defaultOverlaySettings = dr.Settings.Clone();
                // Two-up is a per-row choice and is never carried into the template.
                _defaultOverlaySettings.TwoUpNup = false;
            }
            else
            {
                _defaultOverlaySettings = CapturePerOverlaySettingsFromPanelForTemplate();
            }

            var s = PDF_Overlay.Properties.Settings.Default;
            s.TwoUpDrawLineChecked = _defaultOverlaySettings.DrawLineChecked;
            s.TwoUpRatioChecked = _defaultOverlaySettings.RatioChecked;
            // Offsets, scale and anchor are not persisted; only these fields reach Settings.Save.
            s.OpenPdfAfterMergeChecked = chkFileOpen.Checked;
            s.NupMarginTop = _defaultOverlaySettings.MarginTop;
            s.NupMarginBottom = _defaultOverlaySettings.MarginBottom;
            s.NupMarginLeft = _defaultOverlaySettings.MarginLeft;
            s.NupMarginRight = _defaultOverlaySettings.MarginRight;
            s.NupGap = _defaultOverlaySettings.Gap;
            s.Save();
        }

        /// <summary>
        /// Returns the value limited to the control's range; with Maximum 500, a stored 600 returns
        /// 500 and a negative margin returns the minimum 0.
        /// </summary>
        private static decimal ClampToNumericUpDown(NumericUpDown nud, decimal value)
        {
            if (value < nud.Minimum)
            {
                return nud.Minimum;
            }
            if (value > nud.Maximum)
            {
                return nud.Maximum;
            }
            return value;
        }

        /// <summary>
        /// Every panel control feeds the same handler; this runs only after the persisted values
        /// are loaded.
        /// </summary>
        private void WireOverlayPanelSyncHandlers()
        {
            nudNupMarginTop.ValueChanged += PerOverlayPanel_ControlChanged;
            nudNupMarginBottom.ValueChanged += PerOverlayPanel_ControlChanged;
            nudNupMarginLeft.ValueChanged += PerOverlayPanel_ControlChanged;
            nudNupMarginRight.ValueChanged += PerOverlayPanel_ControlChanged;
            nudNupGap.ValueChanged += PerOverlayPanel_ControlChanged;
            chkRatio.CheckedChanged += PerOverlayPanel_ControlChanged;
            chkDrawLine.CheckedChanged += PerOverlayPanel_ControlChanged;
            nudOffsetHorizontal.ValueChanged += PerOverlayPanel_ControlChanged;
            nudOffsetVertical.ValueChanged += PerOverlayPanel_ControlChanged;
            nudScalePercent.ValueChanged += PerOverlayPanel_ControlChanged;
            cmbAnchor.SelectedIndexChanged += PerOverlayPanel_ControlChanged;
        }

        /// <summary>
        /// Any panel edit recaptures the whole panel into every selected row (or into the current
        /// cell's row when no full row is selected), so all selected rows receive the full panel
        /// set, not just the changed field. Two-up is still read from each row's own cell.
        /// </summary>
        private void PerOverlayPanel_ControlChanged(object sender, EventArgs e)
        {
            if (_suppressOverlayPanelSync)
            {
                return;
            }
            var targets = dgvOverlays.SelectedRows.Count > 0
                ? dgvOverlays.SelectedRows.Cast<DataGridViewRow>()
                : CurrentOverlayRowAsEnumerable();
            foreach (var row in targets)
            {
                EnsureRowData(row).Settings = CapturePerOverlaySettingsFromRow(row);
            }
        }

        /// <summary>
        /// Iterator that yields zero or one row: nothing when there is no current cell or its index
        /// is outside the grid.
        /// </summary>
        private IEnumerable<DataGridViewRow> CurrentOverlayRowAsEnumerable()
        {
            if (dgvOverlays.CurrentCell == null)
            {
                yield break;
            }
            int ri = dgvOverlays.CurrentCell.RowIndex;
            if (ri < 0 || ri >= dgvOverlays.RowCount)
            {
                yield break;
            }
            yield return dgvOverlays.Rows[ri];
        }

        /// <summary>다중 선택 시 화면에 반영한 행 순서(행 인덱스 오름차순)</summary>
        private List<int> GetSelectedOverlayRowIndicesOrdered()
        {
            // SelectedRows follows selection order, not row order, so indices are filtered to the
            // grid, de-duplicated and sorted ascending.
            if (dgvOverlays.SelectedRows.Count > 0)
            {
                return dgvOverlays.SelectedRows.Cast<DataGridViewRow>()
                    .Select(r => r.Index)
                    .Where(i => i >= 0 && i < dgvOverlays.RowCount)
                    .Distinct()
                    .OrderBy(i => i)
                    .ToList();
            }
            // With no whole rows selected, the current cell's row stands in as the selection.
            if (dgvOverlays.CurrentCell != null)
            {
                int ri = dgvOverlays.CurrentCell.RowIndex;
                if (ri >= 0 && ri < dgvOverlays.RowCount)
                {
                    return new List<int> { ri };
                }
            }
            return new List<int>();
        }

        /// <summary>SelectedRows가 비었는데 CurrentCell만 있는 경우를 보완</summary>
        private int? GetSelectedOverlayRowIndex()
        {
            // The lowest selected index represents the selection; null when nothing is selected or
            // current.
            var ordered = GetSelectedOverlayRowIndicesOrdered();
            return ordered.Count > 0 ? (int?)ordered[0] : null;
        }

        /// <summary>
        /// Re-checks the range before indexing Rows, then returns that row.
        /// </summary>
        private bool TryGetSelectedOverlayRow(out DataGridViewRow row)
        {
            row = null;
            var rowIndex = GetSelectedOverlayRowIndex();
            if (!rowIndex.HasValue || rowIndex.Value < 0 || rowIndex.Value >= dgvOverlays.RowCount)
            {
                return false;
            }
            row = dgvOverlays.Rows[rowIndex.Value];
            return true;
        }

        /// <summary>
        /// A row removed by Delete loses its grid link, so both the owner reference and membership
        /// are checked before it is written to.
        /// </summary>
        private static bool IsOverlayRowStillInGrid(DataGridView grid, DataGridViewRow row)
        {
            return row != null && ReferenceEquals(row.DataGridView, grid) && grid.Rows.Contains(row);
        }

        /// <summary>선택이 바뀌기 전에 직전 선택 행(들)에 패널 값을 씁니다.</summary>
        private void FlushPerOverlayPanelToBoundRows()
        {
            // Nothing was bound yet, for example before the first selection.
            if (_overlayPanelBoundRows.Count == 0)
            {
                return;
            }
            // If any bound row has left the grid, the whole flush is skipped rather than writing
            // into detached rows.
            if (_overlayPanelBoundRows.Any(r => !IsOverlayRowStillInGrid(dgvOverlays, r)))
            {
                return;
            }
            foreach (var r in _overlayPanelBoundRows)
            {
                EnsureRowData(r).Settings = CapturePerOverlaySettingsFromRow(r);
            }
        }

        /// <summary>
        /// Saves the panel into the rows it was showing, rebinds to the new selection and loads the
        /// lowest selected row's settings into the panel, or the template when nothing is selected.
        /// </summary>
        private void DgvOverlays_SelectionChanged(object sender, EventArgs e)
        {
            if (_suppressOverlayPanelSync || IsInDesignMode())
            {
                return;
            }
            // Mono는 위쪽 행을 누르면 옛 행과 함께 선택된 채로 먼저 알리므로, 수정키 없는 다중 선택은 건너뜁니다.
            if (dgvOverlays.SelectedRows.Count > 1 && ModifierKeys == Keys.None)
            {
                return;
            }

            // Must come before rebinding, or the previous rows would lose edits made since they
            // were selected.
            FlushPerOverlayPanelToBoundRows();

            var indices = GetSelectedOverlayRowIndicesOrdered();
            _overlayPanelBoundRows.Clear();
            foreach (var ri in indices)
            {
                _overlayPanelBoundRows.Add(dgvOverlays.Rows[ri]);
            }

            // With several rows selected only the first row's values are shown; the next panel
            // edit then writes the whole panel into all of them.
            if (indices.Count > 0)
            {
                var row = dgvOverlays.Rows[indices[0]];
                var dr = EnsureRowData(row);
                ApplyPerOverlaySettingsToPanel(dr.Settings);
            }
            else
            {
                // With no selection the panel falls back to the template so it never shows a
                // removed row's values.
                ApplyPerOverlaySettingsToPanel(_defaultOverlaySettings);
            }
        }

        /// <summary>
        /// Returns the row's settings holder, creating it from the template on first use. TwoUpNup
        /// is refreshed from the checkbox cell each time, because the cell can change without going
        /// through the panel.
        /// </summary>
        private OverlayGridRowData EnsureRowData(DataGridViewRow row)
        {
            if (row.Tag is OverlayGridRowData existing)
            {
                existing.Settings.TwoUpNup = TryGetRowTwoUpNup(row);
                return existing;
            }

            // An older-style Tag holding just the path string is kept as Path; any other Tag
            // yields an empty path that later checks reject.
            string path = row.Tag as string ?? string.Empty;
            var data = new OverlayGridRowData { Path = path, Settings = _defaultOverlaySettings.Clone() };
            data.Settings.TwoUpNup = TryGetRowTwoUpNup(row);
            row.Tag = data;
            return data;
        }

        /// <summary>
        /// Reads the path without creating row data, so read-only passes such as page counting
        /// never alter Tags.
        /// </summary>
        private static string GetRowOverlayPath(DataGridViewRow row)
        {
            if (row?.Tag is OverlayGridRowData d)
            {
                return d.Path ?? string.Empty;
            }
            return row?.Tag as string ?? string.Empty;
        }

        /// <summary>
        /// Builds settings from the current panel values; only TwoUpNup comes from the row, and a
        /// null row gives false. A combo with no selection (-1) is stored as anchor 0.
        /// </summary>
        private PerOverlaySettings CapturePerOverlaySettingsFromRow(DataGridViewRow row)
        {
            return new PerOverlaySettings
            {
                TwoUpNup = row != null && TryGetRowTwoUpNup(row),
                MarginTop = nudNupMarginTop.Value,
                MarginBottom = nudNupMarginBottom.Value,
                MarginLeft = nudNupMarginLeft.Value,
                MarginRight = nudNupMarginRight.Value,
                Gap = nudNupGap.Value,
                RatioChecked = chkRatio.Checked,
                DrawLineChecked = chkDrawLine.Checked,
                OffsetHorizontal = nudOffsetHorizontal.Value,
                OffsetVertical = nudOffsetVertical.Value,
                ScalePercent = nudScalePercent.Value,
                AnchorIndex = cmbAnchor.SelectedIndex >= 0 ? cmbAnchor.SelectedIndex : 0,
            };
        }

        /// <summary>모아찍기 열은 행별 전용이므로 템플릿에는 저장하지 않음.</summary>
        private PerOverlaySettings CapturePerOverlaySettingsFromPanelForTemplate()
        {
            // Captures the panel with two-up forced off, because two-up belongs to individual
            // rows.
            var s = CapturePerOverlaySettingsFromRow(null);
            s.TwoUpNup = false;
            return s;
        }

        /// <summary>
        /// Loads settings into the panel under the suppress flag so the change events do not write
        /// them back to rows; out-of-range numbers are clamped and an invalid anchor becomes 0.
        /// </summary>
        private void ApplyPerOverlaySettingsToPanel(PerOverlaySettings settings)
        {
            if (settings == null)
            {
                return;
            }
            _suppressOverlayPanelSync = true;
            try
            {
                nudNupMarginTop.Value = ClampToNumericUpDown(nudNupMarginTop, settings.MarginTop);
                nudNupMarginBottom.Value = ClampToNumericUpDown(nudNupMarginBottom, settings.MarginBottom);
                nudNupMarginLeft.Value = ClampToNumericUpDown(nudNupMarginLeft, settings.MarginLeft);
                nudNupMarginRight.Value = ClampToNumericUpDown(nudNupMarginRight, settings.MarginRight);
                nudNupGap.Value = ClampToNumericUpDown(nudNupGap, settings.Gap);
                chkRatio.Checked = settings.RatioChecked;
                chkDrawLine.Checked = settings.DrawLineChecked;
                nudOffsetHorizontal.Value = ClampToNumericUpDown(nudOffsetHorizontal, settings.OffsetHorizontal);
                nudOffsetVertical.Value = ClampToNumericUpDown(nudOffsetVertical, settings.OffsetVertical);
                nudScalePercent.Value = ClampToNumericUpDown(nudScalePercent, settings.ScalePercent);
                int ai = settings.AnchorIndex;
                if (ai < 0 || ai >= cmbAnchor.Items.Count)
                {
                    ai = 0;
                }
                cmbAnchor.SelectedIndex = ai;
            }
            finally
            {
                // Cleared in finally so a failed assignment cannot leave panel sync switched off.
                _suppressOverlayPanelSync = false;
            }
        }

        /// <summary>기능 실행·미리보기 직전: 선택 행에 현재 패널 값 강제 저장(선택이 없으면 현재 셀 행).</summary>
        private void FlushPerOverlayPanelToCurrentSelection()
        {
            // Same capture as the change handler but without the suppress check; preview, merge
            // and close call it so the rows hold exactly what the panel shows.
            var targets = dgvOverlays.SelectedRows.Count > 0
                ? dgvOverlays.SelectedRows.Cast<DataGridViewRow>()
                : CurrentOverlayRowAsEnumerable();
            foreach (var row in targets)
            {
                EnsureRowData(row).Settings = CapturePerOverlaySettingsFromRow(row);
            }
        }

        /// <summary>
        /// Has three outcomes: no ID shows a dash, a missing user or any exception shows the
        /// failure text, otherwise the label shows the balance. _currentUserPoints is always
        /// updated to match the label.
        /// </summary>
        private async Task RefreshUserPointAsync()
        {
            if (string.IsNullOrWhiteSpace(_loggedInUserId))
            {
                _currentUserPoints = null;
                lblPoint.Text = "포인트: -";
                return;
            }

            try
            {
                var response = await ApiService.GetUserPointsAsync(_loggedInUserId);
                if (response?.User == null)
                {
                    _currentUserPoints = null;
                    lblPoint.Text = "포인트: 조회 실패";
                    return;
                }
                
                _currentUserPoints = response.User.Points;
                // N0 adds group separators and drops decimals, so 12345 shows as 12,345.
                lblPoint.Text = $"포인트: {_currentUserPoints.Value:N0} P";
            }
            catch
            {
                _currentUserPoints = null;
                lblPoint.Text = "포인트: 조회 실패";
            }
        }

        /// <summary>
        /// Accepts the drag only when the first dropped item is an existing .pdf file; otherwise
        /// Effect stays None and the drop is refused.
        /// </summary>
        private void PanelBase_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && IsPdfFile(files[0]))
                    e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Replaces the base PDF with the first dropped file. An unreadable file reports 0 pages,
        /// so only its name is shown. Start pages of existing rows are not recalculated.
        /// </summary>
        private void PanelBase_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && IsPdfFile(files[0]))
                {
                    _basePdfPath = files[0];
                    var pages = GetPdfPageCount(_basePdfPath);
                    lblBase.Text = pages > 0
                        ? $"{Path.GetFileName(_basePdfPath)} ({pages}페이지)"
                        : Path.GetFileName(_basePdfPath);
                    lblBase.ForeColor = SystemColors.ControlText;
                    UpdateMergeButtonState();
                }
            }
        }

        /// <summary>
        /// The overlay list accepts a drag if any dropped item is a PDF; the drop handler then
        /// ignores the others.
        /// </summary>
        private void GrpOverlays_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Any(IsPdfFile))
                    e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Appends one row per dropped PDF in drop order and chains start pages within this drop,
        /// starting from 1. With a 10-page base and files of 4, 3 and 5 pages, the rows get 1, 5
        /// and 8, and the next value is capped at min(13, 11) = 11. If the base or a file is
        /// unreadable, the start page stops advancing.
        /// </summary>
        private void GrpOverlays_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                int basePages = GetPdfPageCount(_basePdfPath);
                int nextStartPage = 1;

                foreach (var path in files.Where(IsPdfFile))
                {
                    int rowIdx = dgvOverlays.Rows.Add();
                    var row = dgvOverlays.Rows[rowIdx];
                    // New rows take a copy of the template with two-up off, matching the unchecked
                    // cell set below.
                    var perFile = _defaultOverlaySettings.Clone();
                    perFile.TwoUpNup = false;
                    row.Tag = new OverlayGridRowData { Path = path, Settings = perFile };
                    row.Cells[colFileName.Index].Value = Path.GetFileName(path);
                    row.Cells[colTwoUpPerFile.Index].Value = false;
                    row.Cells[colStartPage.Index].Value = nextStartPage.ToString();

                    int overlayPages = GetPdfPageCount(path);
                    if (overlayPages > 0 && basePages > 0)
                    {
                        nextStartPage = Math.Min(nextStartPage + overlayPages, basePages + 1);
                    }
                }
                UpdateMergeButtonState();
                // Selecting the last row raises SelectionChanged, which saves the panel into the
                // previously bound rows and then shows the new row's settings.
                if (dgvOverlays.RowCount > 0)
                {
                    int lastIndex = dgvOverlays.RowCount - 1;
                    dgvOverlays.ClearSelection();
                    dgvOverlays.Rows[lastIndex].Selected = true;
                    dgvOverlays.CurrentCell = dgvOverlays.Rows[lastIndex].Cells[colFileName.Index];
                }
            }
        }

        /// <summary>
        /// Any non-integer or value below 1 in the start-page column reverts to "1". There is no
        /// upper bound here: preview rejects pages past the base, and merge skips them.
        /// </summary>
        private void DgvOverlays_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == colStartPage.Index)
            {
                var val = dgvOverlays.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString();
                if (!int.TryParse(val, out int n) || n < 1)
                    dgvOverlays.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "1";
            }
        }

        /// <summary>
        /// Moves the current cell's row up by one. The row object, and so its Tag settings, moves
        /// intact; the first row does not move.
        /// </summary>
        private void BtnMoveUp_Click(object sender, EventArgs e)
        {
            if (dgvOverlays.SelectedRows.Count == 0 || dgvOverlays.CurrentCell == null) return;
            int idx = dgvOverlays.CurrentCell.RowIndex;
            if (idx <= 0) return;
            var row = dgvOverlays.Rows[idx];
            dgvOverlays.Rows.RemoveAt(idx);
            dgvOverlays.Rows.Insert(idx - 1, row);
            dgvOverlays.CurrentCell = dgvOverlays.Rows[idx - 1].Cells[0];
        }

        /// <summary>
        /// Mirror of move up; the last row does not move.
        /// </summary>
        private void BtnMoveDown_Click(object sender, EventArgs e)
        {
            if (dgvOverlays.SelectedRows.Count == 0 || dgvOverlays.CurrentCell == null) return;
            int idx = dgvOverlays.CurrentCell.RowIndex;
            if (idx >= dgvOverlays.RowCount - 1) return;
            var row = dgvOverlays.Rows[idx];
            dgvOverlays.Rows.RemoveAt(idx);
            dgvOverlays.Rows.Insert(idx + 1, row);
            dgvOverlays.CurrentCell = dgvOverlays.Rows[idx + 1].Cells[0];
        }

        /// <summary>
        /// Fills the two read-only info columns for every row. With two-up, base pages needed are
        /// rounded up half the overlay pages, so 5 pages need (5+1)/2 = 3. A dash marks a missing
        /// file and a question mark an unreadable one.
        /// </summary>
        private void Btn_calcBlankPage_Click(object sender, EventArgs e)
        {
            if (dgvOverlays.RowCount == 0)
            {
                MessageBox.Show("오버레이할 파일을 목록에 추가한 뒤 눌러 주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            for (int i = 0; i < dgvOverlays.RowCount; i++)
            {
                var row = dgvOverlays.Rows[i];
                bool twoUp = TryGetRowTwoUpNup(row);
                string path = GetRowOverlayPath(row);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    row.Cells[colOverlayPageCount.Index].Value = "-";
                    row.Cells[colBasePagesNeeded.Index].Value = "-";
                    continue;
                }

                int overlayPages = GetPdfPageCount(path);
                if (overlayPages <= 0)
                {
                    row.Cells[colOverlayPageCount.Index].Value = "?";
                    row.Cells[colBasePagesNeeded.Index].Value = "?";
                    continue;
                }

                row.Cells[colOverlayPageCount.Index].Value = overlayPages.ToString();
                int basePagesNeeded = twoUp ? (overlayPages + 1) / 2 : overlayPages;
                row.Cells[colBasePagesNeeded.Index].Value = basePagesNeeded.ToString();
            }
        }

        /// <summary>
        /// Delete removes every selected row along with its settings; the row's own dirty-state
        /// path is bypassed, so the key is marked handled.
        /// </summary>
        private void DgvOverlays_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && dgvOverlays.SelectedRows.Count > 0)
            {
                foreach (DataGridViewRow row in dgvOverlays.SelectedRows)
                    dgvOverlays.Rows.Remove(row);
                UpdateMergeButtonState();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks only existence and the extension, case-insensitively; whether the content is a
        /// readable PDF shows up later as a zero page count.
        /// </summary>
        private bool IsPdfFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the whole document read-only just to count pages. It returns 0 for an empty path
        /// or any read error, and callers treat 0 as unknown.
        /// </summary>
        private int GetPdfPageCount(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0;
            try
            {
                using (var fs = File.OpenRead(path))
                using (var doc = PdfReader.Open(fs, PdfDocumentOpenMode.ReadOnly))
                    return doc.PageCount;
            }
            catch
            {
                return 0;
            }
        }

        private void UpdateMergeButtonState()
        {
            // Merge needs a base and at least one row; preview shares the state and still checks
            // its own requirements itself.
            btnMerge.Enabled = !string.IsNullOrEmpty(_basePdfPath) && dgvOverlays.RowCount > 0;
            btnPreview.Enabled = btnMerge.Enabled;
        }

        /// <summary>
        /// Maximum 1 with Value 0 draws an empty bar and avoids a zero-width range.
        /// </summary>
        private void ResetProgressUI()
        {
            prgOverlayFiles.Minimum = 0;
            prgOverlayFiles.Maximum = 1;
            prgOverlayFiles.Value = 0;
            prgOverlayPages.Minimum = 0;
            prgOverlayPages.Maximum = 1;
            prgOverlayPages.Value = 0;
            lblPrgFiles.Text = "   파일: 0/0";
            lblPrgPages.Text = "페이지: 0/0";
        }

        /// <summary>
        /// fileIndex is the number of files already finished and pageIndex the number of pages
        /// done. With fileIndex 2 of 3, the bar is at 2/3 and the label reads 3/3. Totals below 1
        /// are raised to 1, and values are clamped into range before they are assigned.
        /// </summary>
        private void UpdateProgressUI(int fileIndex, int fileTotal, int pageIndex, int pageTotal)
        {
            fileTotal = Math.Max(fileTotal, 1);
            pageTotal = Math.Max(pageTotal, 1);

            prgOverlayFiles.Maximum = fileTotal;
            prgOverlayFiles.Value = Math.Min(Math.Max(fileIndex, 0), fileTotal);
            prgOverlayPages.Maximum = pageTotal;
            prgOverlayPages.Value = Math.Min(Math.Max(pageIndex, 0), pageTotal);

            lblPrgFiles.Text = $"파일: {Math.Min(fileIndex + 1, fileTotal)}/{fileTotal}";
            lblPrgPages.Text = $"페이지: {Math.Min(pageIndex, pageTotal)}/{pageTotal}";

            // 그리드 닫힘 버튼(VisualStyle) 등이 남을 수 있어 패널/진행바까지 함께 갱신
            prgOverlayFiles.Refresh();
            prgOverlayPages.Refresh();
            lblPrgFiles.Refresh();
            lblPrgPages.Refresh();
            pnlProgressFiles.Refresh();
            pnlProgressPages.Refresh();
            // Merging runs on the UI thread, so DoEvents lets the bars repaint; it also processes
            // input, which is why BtnMerge_Click disables the form first.
            Application.DoEvents();
        }

        /// <summary>
        /// Only a real boolean true counts; a null or any other cell value reads as off.
        /// </summary>
        private bool TryGetRowTwoUpNup(DataGridViewRow row)
        {
            if (row == null) return false;
            var v = row.Cells[colTwoUpPerFile.Index].Value;
            if (v is bool b) return b;
            return false;
        }

        /// <summary>
        /// Replaces the default header of the two-up column with a checkbox showing all/none/mixed
        /// plus the header text; Handled stops the grid painting over it. For a 24 px header, the
        /// 13 px box sits (24 - 13) / 2 = 5 px from the top.
        /// </summary>
        private void DgvOverlays_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex != colTwoUpPerFile.Index || e.RowIndex != -1)
            {
                return;
            }

            e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);

            const int cb = 13;
            const int gap = 4;
            var pad = e.CellBounds.Left + 3;
            var top = e.CellBounds.Y + (e.CellBounds.Height - cb) / 2;
            var checkRect = new Rectangle(pad, top, cb, cb);
            // Uses the themed checkbox when visual styles are active, and the classic drawing
            // otherwise.
            if (Application.RenderWithVisualStyles)
            {
                CheckBoxRenderer.DrawCheckBox(e.Graphics, new Point(pad, top), GetTwoUpColumnHeaderCheckState());
            }
            else
            {
                DrawHeaderCheckFallback(e.Graphics, checkRect, GetTwoUpColumnHeaderCheckState());
            }

            var textLeft = pad + cb + gap;
            var textBounds = new Rectangle(textLeft, e.CellBounds.Y, e.CellBounds.Right - textLeft - 2, e.CellBounds.Height);
            TextRenderer.DrawText(e.Graphics, colTwoUpPerFile.HeaderText, e.CellStyle.Font, textBounds, e.CellStyle.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            e.Handled = true;
        }

        /// <summary>
        /// ControlPaint only knows checked or unchecked, so a mixed state is drawn as unchecked in
        /// the classic style.
        /// </summary>
        private static void DrawHeaderCheckFallback(Graphics g, Rectangle bounds, CheckBoxState state)
        {
            var bs = ButtonState.Normal;
            if (state == CheckBoxState.CheckedNormal)
            {
                bs |= ButtonState.Checked;
            }
            ControlPaint.DrawCheckBox(g, bounds, bs);
        }

        /// <summary>
        /// Counts the real rows: no rows or none checked gives unchecked, all checked gives
        /// checked, anything else gives mixed; 2 of 3 rows checked is mixed.
        /// </summary>
        private CheckBoxState GetTwoUpColumnHeaderCheckState()
        {
            int n = 0;
            int on = 0;
            foreach (DataGridViewRow row in dgvOverlays.Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }
                n++;
                if (TryGetRowTwoUpNup(row))
                {
                    on++;
                }
            }
            if (n == 0 || on == 0)
            {
                return CheckBoxState.UncheckedNormal;
            }
            if (on == n)
            {
                return CheckBoxState.CheckedNormal;
            }
            return CheckBoxState.MixedNormal;
        }

        /// <summary>
        /// Wired to the column header click, where RowIndex is -1; a left click anywhere on this
        /// column's header toggles all rows.
        /// </summary>
        private void DgvOverlays_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex != -1 || e.ColumnIndex != colTwoUpPerFile.Index || e.Button != MouseButtons.Left)
            {
                return;
            }
            ToggleAllTwoUpNupFromHeader();
        }

        /// <summary>
        /// If every row is already checked all are cleared; otherwise all are set. In an empty grid
        /// allOn stays true, so the new value is false and nothing changes.
        /// </summary>
        private void ToggleAllTwoUpNupFromHeader()
        {
            bool allOn = true;
            foreach (DataGridViewRow row in dgvOverlays.Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }
                if (!TryGetRowTwoUpNup(row))
                {
                    allOn = false;
                    break;
                }
            }
            bool newValue = !allOn;
            foreach (DataGridViewRow row in dgvOverlays.Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }
                // The cell and the row's settings are written together so TwoUpNup never disagrees
                // with the checkbox.
                row.Cells[colTwoUpPerFile.Index].Value = newValue;
                EnsureRowData(row).Settings.TwoUpNup = newValue;
            }
            // Repaints the column, including the header checkbox, whose state depends on every
            // row.
            dgvOverlays.InvalidateColumn(colTwoUpPerFile.Index);
        }

        /// <summary>
        /// A checkbox edit stays uncommitted until the cell is left. Committing as soon as it turns
        /// dirty makes the cell value, the row's TwoUpNup and the header state update on the click
        /// itself.
        /// </summary>
        private void DgvOverlays_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (!dgvOverlays.IsCurrentCellDirty || dgvOverlays.CurrentCell == null)
            {
                return;
            }
            if (dgvOverlays.CurrentCell.OwningColumn.Index != colTwoUpPerFile.Index)
            {
                return;
            }
            dgvOverlays.CommitEdit(DataGridViewDataErrorContexts.Commit);
            if (TryGetSelectedOverlayRow(out var r))
            {
                EnsureRowData(r).Settings.TwoUpNup = TryGetRowTwoUpNup(r);
            }
            // Row index -1 targets the header cell, so its all/none/mixed box is redrawn.
            dgvOverlays.InvalidateCell(colTwoUpPerFile.Index, -1);
        }

        /// <summary>
        /// Renders the selected row's overlay onto its start page as a single-page PDF in the temp
        /// folder and opens it. Only the first overlay page (or the first two with two-up) is
        /// shown, and no points are charged.
        /// </summary>
        private void BtnPreview_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_basePdfPath))
            {
                MessageBox.Show("베이스 PDF 파일을 선택해 주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Pending panel values are written into the row first so the preview reflects what is
            // on screen.
            FlushPerOverlayPanelToCurrentSelection();
            if (!TryGetSelectedOverlayRow(out DataGridViewRow selectedRow))
            {
                MessageBox.Show("미리보기할 오버레이 파일을 목록에서 선택해 주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var drPreview = EnsureRowData(selectedRow);
            string overlayPath = drPreview.Path;
            if (string.IsNullOrEmpty(overlayPath) || !File.Exists(overlayPath))
            {
                MessageBox.Show("선택한 행의 오버레이 파일 경로가 유효하지 않습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The start page is parsed the same way as in merge: anything invalid or below 1
            // becomes 1.
            if (!int.TryParse(selectedRow.Cells[colStartPage.Index].Value?.ToString(), out var previewStartPage) || previewStartPage < 1)
            {
                previewStartPage = 1;
            }
            var firstOverlay = new OverlayItem
            {
                Path = overlayPath,
                StartPage = previewStartPage,
                Settings = drPreview.Settings.Clone()
            };
            int basePages = GetPdfPageCount(_basePdfPath);
            if (basePages <= 0)
            {
                MessageBox.Show("베이스 PDF 페이지 수를 확인할 수 없습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Unlike merge, which skips pages past the end, preview refuses a start page beyond
            // the base.
            int anchorPageIndex = firstOverlay.StartPage; // 1-based base page
            if (anchorPageIndex < 1 || anchorPageIndex > basePages)
            {
                MessageBox.Show("선택한 오버레이의 시작페이지가 베이스 PDF 범위를 벗어났습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                // The GUID "N" format gives 32 hex digits without hyphens, so every preview gets a
                // new file and an open viewer never blocks the next one.
                var previewFilePath = Path.Combine(Path.GetTempPath(), $"pdf_overlay_preview_{Guid.NewGuid():N}.pdf");
                using (var previewMs = BuildPreviewPdfStream(_basePdfPath, firstOverlay, anchorPageIndex))
                using (var fs = File.Create(previewFilePath))
                {
                    previewMs.CopyTo(fs);
                }

                OpenWithDefaultProgram(previewFilePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("미리보기 생성 중 오류가 발생했습니다.\n" + ex.Message, "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Validates inputs, snapshots rows into OverlayItems, checks points, asks for an output
        /// path, merges with the form disabled, then deducts points and optionally opens the
        /// result.
        /// </summary>
        private async void BtnMerge_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_basePdfPath))
            {
                MessageBox.Show("베이스 PDF 파일을 선택해 주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (dgvOverlays.RowCount == 0)
            {
                MessageBox.Show("오버레이할 PDF 파일을 추가해 주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Ensures the selected rows hold the panel's current values before they are
            // snapshotted.
            FlushPerOverlayPanelToCurrentSelection();

            var overlays = new List<OverlayItem>();
            // Row order is drawing order, so a later row landing on the same base page is drawn
            // over an earlier one. Rows whose file no longer exists are skipped without a message.
            for (int i = 0; i < dgvOverlays.RowCount; i++)
            {
                var row = dgvOverlays.Rows[i];
                var path = GetRowOverlayPath(row);
                var pageVal = row.Cells[colStartPage.Index].Value?.ToString();
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    if (!int.TryParse(pageVal, out int startPage) || startPage < 1)
                        startPage = 1;
                    var dr = EnsureRowData(row);
                    overlays.Add(new OverlayItem
                    {
                        Path = path,
                        StartPage = startPage,
                        Settings = dr.Settings.Clone()
                    });
                }
            }

            if (overlays.Count == 0)
            {
                MessageBox.Show("유효한 오버레이 파일이 없습니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The charge counts every readable overlay page, including pages that fall past the
            // base and are not drawn. Two files of 4 and 3 pages cost 7 points whether or not
            // two-up is on.
            int requiredPoints = CalculateRequiredPoints(overlays);
            if (requiredPoints < 0)
            {
                requiredPoints = 0;
            }

            // A zero charge skips the login and balance checks entirely.
            if (requiredPoints > 0)
            {
                if (string.IsNullOrWhiteSpace(_loggedInUserId))
                {
                    MessageBox.Show("로그인 정보가 없어 포인트 차감을 진행할 수 없습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                // The balance is refreshed right before comparing instead of trusting the label,
                // which may be stale.
                await RefreshUserPointAsync();
                if (!_currentUserPoints.HasValue)
                {
                    MessageBox.Show("현재 포인트를 확인할 수 없어 작업을 중단합니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                if (_currentUserPoints.Value < requiredPoints)
                {
                    MessageBox.Show(
                        $"포인트가 부족합니다.\n필요: {requiredPoints:N0} P\n보유: {_currentUserPoints.Value:N0} P",
                        "포인트 부족",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
            }

            // Defaults to the base file's folder and name with a suffix, so report.pdf suggests
            // report_overlay.pdf.
            using (var saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "PDF 파일 (*.pdf)|*.pdf";
                saveDialog.DefaultExt = "pdf";
                saveDialog.InitialDirectory = Path.GetDirectoryName(_basePdfPath);
                saveDialog.FileName = Path.GetFileNameWithoutExtension(_basePdfPath) + "_overlay.pdf";
                saveDialog.Title = "저장할 파일 선택";

                if (saveDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // 진행 표시의 DoEvents 동안 클릭·목록 편집·닫기가 끼어들지 않도록 창을 잠급니다.
                    Enabled = false;
                    // The finally re-enables the form even when merging throws.
                    try
                    {
                        // Runs synchronously; any exception skips the deduction below and reaches
                        // the outer catch, so a failed merge is not charged.
                        MergePdfs(
                            _basePdfPath,
                            overlays,
                            saveDialog.FileName);
                    }
                    finally
                    {
                        Enabled = true;
                    }

                    if (requiredPoints > 0)
                    {
                        // Points are deducted only after the file is written; if the deduction
                        // fails, the saved file is kept and the reason is shown.
                        var (deductSuccess, deductMessage, remainingPoints) = await ApiService.DeductPointAsync(_loggedInUserId, requiredPoints);
                        if (deductSuccess)
                        {
                            // The balance returned by the deduction call replaces the local value
                            // and the label.
                            _currentUserPoints = remainingPoints;
                            lblPoint.Text = $"포인트: {remainingPoints:N0} P";
                            MessageBox.Show(
                                $"PDF 합치기가 완료되었습니다.\n{saveDialog.FileName}\n\n차감 포인트: {requiredPoints:N0} P",
                                "완료",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(
                                $"PDF 합치기는 완료되었지만 포인트 차감에 실패했습니다.\n사유: {deductMessage}",
                                "차감 실패",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show("PDF 합치기가 완료되었습니다.\n" + saveDialog.FileName, "완료", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Runs after either completion message and only if the open-after checkbox is
                    // ticked.
                    TryOpenMergedPdfIfRequested(saveDialog.FileName);
                }
                catch (Exception ex)
                {
                    // Catches failures from merging, writing the file and the deduction call; each
                    // shows the exception message.
                    MessageBox.Show("오류가 발생했습니다:\n" + ex.Message, "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the option is ticked and the saved file exists; failure to open only
        /// warns, because the file is already saved.
        /// </summary>
        private void TryOpenMergedPdfIfRequested(string pdfPath)
        {
            if (!chkFileOpen.Checked || string.IsNullOrWhiteSpace(pdfPath) || !File.Exists(pdfPath))
            {
                return;
            }
            try
            {
                OpenWithDefaultProgram(pdfPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("저장된 PDF를 기본 프로그램으로 열 수 없습니다.\n" + ex.Message, "파일 열기", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 파일·주소를 기본 프로그램으로 엽니다. Mono의 셸 실행은 리눅스에서 xdg-open을 찾고도 실행하지 않으므로 직접 실행합니다.
        /// </summary>
        private static void OpenWithDefaultProgram(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The target is wrapped in quotes so a path with spaces reaches the opener as a
                // single argument.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + target + "\"") { UseShellExecute = false });
                return;
            }
            // Elsewhere shell execution opens the file or address with its associated program.
            Process.Start(new ProcessStartInfo
            {
                FileName = target,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Sums the page counts of all snapshot files, with unreadable files counting 0; a null
        /// list costs nothing.
        /// </summary>
        private int CalculateRequiredPoints(List<OverlayItem> overlays)
        {
            if (overlays == null)
            {
                return 0;
            }

            int totalOverlayPages = 0;
            foreach (var ov in overlays)
            {
                int pages = GetPdfPageCount(ov.Path);
                if (pages > 0)
                {
                    totalOverlayPages += pages;
                }
            }

            return totalOverlayPages;
        }

        /// <summary>
        /// 72 points per inch over 25.4 mm per inch: 20 mm gives about 56.69 pt and 5 mm about
        /// 14.17 pt.
        /// </summary>
        private static double MmToPoint(decimal mm)
        {
            return ((double)mm) * 72.0 / 25.4;
        }

        /// <summary>
        /// Turns the percent into a factor, so 150 becomes 1.5, floored at 0.1. Offsets become
        /// points, and only anchor index 1 means centred.
        /// </summary>
        private static void GetOverlayTransformParameters(PerOverlaySettings st, out double offsetX, out double offsetY, out double scale, out bool anchorCenter)
        {
            offsetX = MmToPoint(st.OffsetHorizontal);
            offsetY = MmToPoint(st.OffsetVertical);
            scale = Math.Max(0.1, ((double)st.ScalePercent) / 100.0);
            anchorCenter = st.AnchorIndex == 1;
        }

        /// <summary>두쪽 모아찍기 여백: UI(mm) → PDF 포인트</summary>
        private static void GetNupMarginPoints(
            PerOverlaySettings st,
            out double topPt,
            out double bottomPt,
            out double leftPt,
            out double rightPt,
            out double gapPt)
        {
            // All five values are converted the same way; they are used as page coordinates
            // measured from the top-left.
            topPt = MmToPoint(st.MarginTop);
            bottomPt = MmToPoint(st.MarginBottom);
            leftPt = MmToPoint(st.MarginLeft);
            rightPt = MmToPoint(st.MarginRight);
            gapPt = MmToPoint(st.Gap);
        }

        /// <summary>
        /// 세로(상·하) 두 인쇄 칸. 폭=페이지폭−좌우여백, 높이=(페이지높이−상하여백−칸사이 간격)/2.
        /// </summary>
        private static void GetVerticalTwoUpCells(
            double pageWidth,
            double pageHeight,
            double marginLeft,
            double marginTop,
            double marginRight,
            double marginBottom,
            double gapPt,
            out double topCellX,
            out double topCellY,
            out double topCellW,
            out double topCellH,
            out double bottomCellX,
            out double bottomCellY,
            out double bottomCellW,
            out double bottomCellH)
        {
            // On A4 (595 x 842 pt) with 20 mm margins and a 5 mm gap: cw = 481.61, ch = 728.61, h
            // = (728.61 - 14.17) / 2 = 357.22, and the bottom cell starts at 56.69 + 357.22 +
            // 14.17 = 428.08. The floors of 1 keep the cells positive when margins exceed the
            // page.
            double cw = pageWidth - marginLeft - marginRight;
            double ch = pageHeight - marginTop - marginBottom;
            if (cw < 1) cw = 1;
            if (ch < 1) ch = 1;
            double h = (ch - gapPt) / 2.0;
            if (h < 1) h = 1;

            topCellX = marginLeft;
            topCellY = marginTop;
            topCellW = cw;
            topCellH = h;

            bottomCellX = marginLeft;
            bottomCellY = marginTop + h + gapPt;
            bottomCellW = cw;
            bottomCellH = h;
        }

        /// <summary>
        /// 정비율 / 가운데·기준점 / X·Y 이동 / 확대/축소(%) 반영.
        /// 좌우·상하 이동은 mm 입력을 points로 환산.
        /// </summary>
        private static void ComputeTwoUpOverlayDrawRect(
            PerOverlaySettings st,
            double cellX,
            double cellY,
            double cellW,
            double cellH,
            double srcW,
            double srcH,
            out double drawX,
            out double drawY,
            out double drawW,
            out double drawH)
        {
            // Used for both two-up and single-cell placement. The cell is either filled by
            // stretching or fitted with the aspect ratio kept; the size is then scaled and placed
            // at the centre or the top-left, plus offsets.
            GetOverlayTransformParameters(st, out double offsetX, out double offsetY, out double scale, out bool anchorCenter);

            double baseW;
            double baseH;
            if (!st.RatioChecked)
            {
                // A cell of zero or negative size yields an empty rectangle instead of dividing by
                // zero.
                if (cellW <= 0 || cellH <= 0)
                {
                    drawX = drawY = drawW = drawH = 0;
                    return;
                }
                baseW = cellW;
                baseH = cellH;
            }
            else
            {
                if (cellW <= 0 || cellH <= 0 || srcW <= 0 || srcH <= 0)
                {
                    drawX = drawY = drawW = drawH = 0;
                    return;
                }
                // Fitting example: a 481.6 x 357.2 cell with a 595 x 842 source gives s =
                // min(0.809, 0.424) = 0.424, so 252.4 x 357.2. Centred at 100%, x = 56.69 + (481.6
                // - 252.4) / 2 = 171.3.
                double s = Math.Min(cellW / srcW, cellH / srcH);
                baseW = srcW * s;
                baseH = srcH * s;
            }

            drawW = baseW * scale;
            drawH = baseH * scale;

            if (anchorCenter)
            {
                // When centred, scaling grows or shrinks around the cell's centre, and the overlay
                // can extend past the cell and the page.
                drawX = cellX + (cellW - drawW) / 2.0 + offsetX;
                drawY = cellY + (cellH - drawH) / 2.0 + offsetY;
            }
            else
            {
                // When anchored top-left, scaling grows only to the right and down from the cell
                // corner plus the offset.
                drawX = cellX + offsetX;
                drawY = cellY + offsetY;
            }
        }

        private static void DrawOverlayImageBorderIfRequested(
            XGraphics gfx,
            double x,
            double y,
            double w,
            double h,
            bool drawLine)
        {
            // The outline follows the drawn overlay, not the cell, and is skipped for empty
            // rectangles.
            if (!drawLine || w <= 0 || h <= 0)
            {
                return;
            }
            var pen = new XPen(XColors.Black, 0.3);
            gfx.DrawRectangle(pen, x, y, w, h);
        }

        /// <summary>
        /// Builds a one-page document the size of the chosen base page: the base page is drawn as a
        /// form, then the overlay is drawn on top with the same placement math as MergePdfs.
        /// Returns a stream rewound to the start, which the caller disposes.
        /// </summary>
        private MemoryStream BuildPreviewPdfStream(string basePath, OverlayItem firstOverlay, int basePageNumber)
        {
            var ms = new MemoryStream();
            using (var baseFs = File.OpenRead(basePath))
            using (var baseDoc = PdfReader.Open(baseFs, PdfDocumentOpenMode.Import))
            using (var outDoc = new PdfDocument())
            {
                // Checked again here because the stream can be built from any page number.
                if (basePageNumber < 1 || basePageNumber > baseDoc.PageCount)
                {
                    throw new InvalidOperationException("미리보기 대상 페이지가 베이스 PDF 범위를 벗어났습니다.");
                }

                PdfPage srcPage = baseDoc.Pages[basePageNumber - 1];
                double pw = srcPage.Width;
                double ph = srcPage.Height;

                PdfPage destPage = outDoc.AddPage();
                destPage.Width = pw;
                destPage.Height = ph;

                // The base file is opened a second time as an XPdfForm because page content is
                // drawn from the form, while the import document above only supplies page sizes.
                using (var baseFs2 = File.OpenRead(basePath))
                using (var baseForm = XPdfForm.FromStream(baseFs2))
                using (var overlayFs = File.OpenRead(firstOverlay.Path))
                using (var overlayForm = XPdfForm.FromStream(overlayFs))
                using (var gfx = XGraphics.FromPdfPage(destPage))
                {
                    // Form page numbers are 1-based, matching basePageNumber.
                    baseForm.PageNumber = basePageNumber;
                    gfx.DrawImage(baseForm, 0, 0, pw, ph);

                    // An overlay with no pages leaves the preview as the plain base page.
                    if (overlayForm.PageCount > 0)
                    {
                        // With no settings, a default object is used: zero margins and offsets,
                        // and scale 0 floored to 10%.
                        var st = firstOverlay.Settings ?? new PerOverlaySettings();

                        if (st.TwoUpNup)
                        {
                            GetNupMarginPoints(st, out double nupTop, out double nupBottom, out double nupLeft, out double nupRight, out double nupGap);
                            GetVerticalTwoUpCells(
                                pw, ph,
                                nupLeft, nupTop, nupRight, nupBottom, nupGap,
                                out double topCellX, out double topCellY, out double topCellW, out double topCellH,
                                out double bottomCellX, out double bottomCellY, out double bottomCellW, out double bottomCellH);

                            double[] widths;
                            double[] heights;
                            // Page sizes come from a separate read-only open, one entry per
                            // overlay page, for the ratio-fit calculation.
                            using (var olTmp = PdfReader.Open(firstOverlay.Path, PdfDocumentOpenMode.ReadOnly))
                            {
                                int opc = olTmp.PageCount;
                                widths = new double[opc];
                                heights = new double[opc];
                                for (int oi = 0; oi < opc; oi++)
                                {
                                    widths[oi] = olTmp.Pages[oi].Width;
                                    heights[oi] = olTmp.Pages[oi].Height;
                                }
                            }

                            overlayForm.PageNumber = 1;
                            ComputeTwoUpOverlayDrawRect(
                                st,
                                topCellX, topCellY, topCellW, topCellH,
                                widths[0], heights[0],
                                out double dx0, out double dy0, out double dw0, out double dh0);
                            gfx.DrawImage(overlayForm, dx0, dy0, dw0, dh0);
                            DrawOverlayImageBorderIfRequested(gfx, dx0, dy0, dw0, dh0, st.DrawLineChecked);

                            // A one-page overlay leaves the bottom cell empty.
                            if (overlayForm.PageCount >= 2)
                            {
                                overlayForm.PageNumber = 2;
                                ComputeTwoUpOverlayDrawRect(
                                    st,
                                    bottomCellX, bottomCellY, bottomCellW, bottomCellH,
                                    widths[1], heights[1],
                                    out double dx1, out double dy1, out double dw1, out double dh1);
                                gfx.DrawImage(overlayForm, dx1, dy1, dw1, dh1);
                                DrawOverlayImageBorderIfRequested(gfx, dx1, dy1, dw1, dh1, st.DrawLineChecked);
                            }
                        }
                        else
                        {
                            // Single mode still uses the margins to bound one cell; the gap is
                            // ignored.
                            GetNupMarginPoints(st, out double mtop, out double mbot, out double mleft, out double mright, out double mgap);
                            double cellW1 = pw - mleft - mright;
                            double cellH1 = ph - mtop - mbot;
                            if (cellW1 < 1) cellW1 = 1;
                            if (cellH1 < 1) cellH1 = 1;

                            double oow;
                            double ooh;
                            using (var olTmp = PdfReader.Open(firstOverlay.Path, PdfDocumentOpenMode.ReadOnly))
                            {
                                oow = olTmp.Pages[0].Width;
                                ooh = olTmp.Pages[0].Height;
                            }

                            overlayForm.PageNumber = 1;
                            ComputeTwoUpOverlayDrawRect(
                                st,
                                mleft, mtop, cellW1, cellH1,
                                oow, ooh,
                                out double dx, out double dy, out double dw, out double dh);
                            gfx.DrawImage(overlayForm, dx, dy, dw, dh);
                            DrawOverlayImageBorderIfRequested(gfx, dx, dy, dw, dh, st.DrawLineChecked);
                        }
                    }
                }

                // The false argument leaves the MemoryStream open after the document is disposed,
                // so it can be returned.
                outDoc.Save(ms, false);
            }

            // Rewound so the caller's CopyTo starts at the beginning.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// First redraws every base page into a new document, then draws each overlay, in list
        /// order, onto pages starting at its start page. The output file is created only after all
        /// drawing succeeds, so a failure leaves no partial file.
        /// </summary>
        private void MergePdfs(string basePath, List<OverlayItem> overlays, string outputPath)
        {
            ResetProgressUI();
            // At least 1 so the file progress bar never gets a zero range.
            int fileTotal = Math.Max(overlays.Count, 1);
            using (var baseFs = File.OpenRead(basePath))
            using (var baseDoc = PdfReader.Open(baseFs, PdfDocumentOpenMode.Import))
            using (var outDoc = new PdfDocument())
            {
                if (baseDoc.PageCount == 0)
                {
                    // An empty base would give nothing to draw on, so the merge stops with an
                    // error.
                    throw new InvalidOperationException("베이스 PDF 파일에 페이지가 없습니다.");
                }

                // Copy all pages from base
                using (var baseFormFs = File.OpenRead(basePath))
                using (var basePdfForm = XPdfForm.FromStream(baseFormFs))
                {
                    for (int i = 0; i < baseDoc.PageCount; i++)
                    {
                        PdfPage srcPage = baseDoc.Pages[i];
                        double pw = srcPage.Width;
                        double ph = srcPage.Height;
                        var destPage = outDoc.AddPage();
                        destPage.Width = pw;
                        destPage.Height = ph;
                        using (var gfx = XGraphics.FromPdfPage(destPage))
                        {
                            basePdfForm.PageNumber = i + 1;
                            gfx.DrawImage(basePdfForm, 0, 0, pw, ph);
                        }
                    }
                }

                // Each overlay on its page (StartPage = 1-based). 파일마다 PerOverlaySettings 적용.
                for (int overlayIndex = 0; overlayIndex < overlays.Count; overlayIndex++)
                {
                    var ov = overlays[overlayIndex];
                    // Start pages are 1-based in the grid; anything below 1 is treated as the
                    // first page.
                    int startPageIndex = ov.StartPage - 1; // 0-based
                    if (startPageIndex < 0) startPageIndex = 0;

                    using (var overlayFs = File.OpenRead(ov.Path))
                    using (var overlayPdf = XPdfForm.FromStream(overlayFs))
                    {
                        // At least 1 so an empty overlay still gives a valid page range.
                        int overlayPageTotal = Math.Max(overlayPdf.PageCount, 1);
                        UpdateProgressUI(overlayIndex, fileTotal, 0, overlayPageTotal);

                        // Missing settings fall back to the same defaults as in preview.
                        var st = ov.Settings ?? new PerOverlaySettings();

                        if (st.TwoUpNup)
                        {
                            double[] widths;
                            double[] heights;
                            using (var olTmp = PdfReader.Open(ov.Path, PdfDocumentOpenMode.ReadOnly))
                            {
                                int opc = olTmp.PageCount;
                                widths = new double[opc];
                                heights = new double[opc];
                                for (int oi = 0; oi < opc; oi++)
                                {
                                    widths[oi] = olTmp.Pages[oi].Width;
                                    heights[oi] = olTmp.Pages[oi].Height;
                                }
                            }

                            GetNupMarginPoints(st, out double nupTop, out double nupBottom, out double nupLeft, out double nupRight, out double nupGap);

                            // Pages are taken in pairs (0,1), (2,3) and so on, each pair onto one
                            // base page. With start page 3 and 5 overlay pages, base indices 2, 3
                            // and 4 are used, and the last holds only the top cell.
                            for (int op = 0; op < overlayPdf.PageCount; op += 2)
                            {
                                int baseIdx = startPageIndex + (op / 2);
                                // Pairs that fall past the last base page are skipped, but
                                // progress still advances.
                                if (baseIdx < 0 || baseIdx >= outDoc.PageCount)
                                {
                                    UpdateProgressUI(overlayIndex, fileTotal, Math.Min(op + 2, overlayPageTotal), overlayPageTotal);
                                    continue;
                                }

                                var destPage = outDoc.Pages[baseIdx];
                                double pageW = destPage.Width;
                                double pageH = destPage.Height;

                                // Cells are recomputed for each destination page because base
                                // pages can differ in size.
                                GetVerticalTwoUpCells(
                                    pageW, pageH,
                                    nupLeft, nupTop, nupRight, nupBottom, nupGap,
                                    out double topCellX, out double topCellY, out double topCellW, out double topCellH,
                                    out double bottomCellX, out double bottomCellY, out double bottomCellW, out double bottomCellH);

                                // Drawing is added to the page's existing content, so the base
                                // page and any earlier overlays stay underneath.
                                using (var gfx = XGraphics.FromPdfPage(destPage))
                                {
                                    int olA = op;
                                    overlayPdf.PageNumber = olA + 1;
                                    ComputeTwoUpOverlayDrawRect(
                                        st,
                                        topCellX, topCellY, topCellW, topCellH,
                                        widths[olA], heights[olA],
                                        out double dxA, out double dyA, out double dwA, out double dhA);
                                    gfx.DrawImage(overlayPdf, dxA, dyA, dwA, dhA);
                                    DrawOverlayImageBorderIfRequested(gfx, dxA, dyA, dwA, dhA, st.DrawLineChecked);

                                    int olB = op + 1;
                                    // An odd final page has no partner and leaves the bottom cell
                                    // empty.
                                    if (olB < overlayPdf.PageCount)
                                    {
                                        overlayPdf.PageNumber = olB + 1;
                                        ComputeTwoUpOverlayDrawRect(
                                            st,
                                            bottomCellX, bottomCellY, bottomCellW, bottomCellH,
                                            widths[olB], heights[olB],
                                            out double dxB, out double dyB, out double dwB, out double dhB);
                                        gfx.DrawImage(overlayPdf, dxB, dyB, dwB, dhB);
                                        DrawOverlayImageBorderIfRequested(gfx, dxB, dyB, dwB, dhB, st.DrawLineChecked);
                                    }
                                }

                                UpdateProgressUI(overlayIndex, fileTotal, Math.Min(op + 2, overlayPageTotal), overlayPageTotal);
                            }
                        }
                        else
                        {
                            double[] widths;
                            double[] heights;
                            using (var olTmp = PdfReader.Open(ov.Path, PdfDocumentOpenMode.ReadOnly))
                            {
                                int opc = olTmp.PageCount;
                                widths = new double[opc];
                                heights = new double[opc];
                                for (int oi = 0; oi < opc; oi++)
                                {
                                    widths[oi] = olTmp.Pages[oi].Width;
                                    heights[oi] = olTmp.Pages[oi].Height;
                                }
                            }

                            GetNupMarginPoints(st, out double mT, out double mB, out double mL, out double mRi, out double mGap);

                            // One overlay page per base page, starting at the start page; pages
                            // past the end of the base are skipped.
                            for (int op = 0; op < overlayPdf.PageCount; op++)
                            {
                                int baseIndex = startPageIndex + op;
                                if (baseIndex < 0 || baseIndex >= outDoc.PageCount)
                                {
                                    UpdateProgressUI(overlayIndex, fileTotal, op + 1, overlayPageTotal);
                                    continue;
                                }

                                var destPage = outDoc.Pages[baseIndex];
                                double pageW = destPage.Width;
                                double pageH = destPage.Height;
                                // Same single cell as the preview: page minus margins, floored at
                                // 1 pt.
                                double cellW = pageW - mL - mRi;
                                double cellH = pageH - mT - mB;
                                if (cellW < 1) cellW = 1;
                                if (cellH < 1) cellH = 1;

                                using (var gfx = XGraphics.FromPdfPage(destPage))
                                {
                                    overlayPdf.PageNumber = op + 1;
                                    ComputeTwoUpOverlayDrawRect(
                                        st,
                                        mL, mT, cellW, cellH,
                                        widths[op], heights[op],
                                        out double dx, out double dy, out double dw, out double dh);
                                    gfx.DrawImage(overlayPdf, dx, dy, dw, dh);
                                    DrawOverlayImageBorderIfRequested(gfx, dx, dy, dw, dh, st.DrawLineChecked);
                                }

                                UpdateProgressUI(overlayIndex, fileTotal, op + 1, overlayPageTotal);
                            }
                        }

                        // Marks this file as finished, which advances the file bar before the next
                        // file starts.
                        UpdateProgressUI(overlayIndex + 1, fileTotal, overlayPageTotal, overlayPageTotal);
                    }
                }

                // File.Create replaces any existing file at the path chosen in the save dialog.
                using (var outFs = File.Create(outputPath))
                {
                    outDoc.Save(outFs, false);
                }
            }
        }

        /// <summary>
        /// Opens a fixed address in the default program; a failure shows the exception message.
        /// </summary>
        private void btnHomepage_Click(object sender, EventArgs e)
        {
            try
            {
                OpenWithDefaultProgram("https://vendor-home.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "홈페이지를 열 수 없습니다.\n" + ex.Message,
                    "오류",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 업데이트 체크
        /// </summary>
        public async Task CheckForUpdates()
        {
            // Asks the server for its latest version. A blank answer shows a connection warning; a
            // newer version asks whether to run the updater, and an equal or older one reports
            // that this version is current.
            try
            {
                // 서버에서 새로운 버전 정보 가져오기
               string newVersion = await GetNewVersionFromServerAsync();

                if (string.IsNullOrWhiteSpace(newVersion))
                {
                    MessageBox.Show(
                        "업데이트 서버에 연결할 수 없거나, 버전 정보를 가져오지 못했습니다.\n\n" +
                        "잠시 후 다시 시도해 주세요.",
                        "업데이트 확인",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // 서버 버전이 더 높으면 업데이트 모듈 실행
                if (CompareVersions(newVersion, app_ver) > 0)
                {
                    // The version strings are compared numerically by CompareVersions, so 1.10.0
                    // is newer than 1.9.9.
                    var result = MessageBox.Show(
                        this,
                        $"새로운 버전이 있습니다.\n\n" +
                        $"서버 최신 버전: {newVersion}\n\n" +
                        $"프로그램 버전: {app_ver}\n" +
                        $"지금 업데이트하시겠습니까?\n",
                        $"{app_name} 업데이트",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        RunGuiUpdater(app_name);
                    }
                }
                else
                {
                    MessageBox.Show(this, $"서버 최신 버전: {newVersion}\n\n프로그램 버전: {app_ver}\n현재 최신 버전을 사용 중입니다.",
                        "업데이트 확인", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // For a web error, the server's response body, when present, is appended under the
                // message to show what the server returned.
                string responseBody = "";
                if (ex is System.Net.WebException webEx)
                {
                    if (webEx.Response is System.Net.HttpWebResponse httpResp)
                    {
                        using (var reader = new System.IO.StreamReader(httpResp.GetResponseStream() ?? System.IO.Stream.Null))
                        {
                            responseBody = reader.ReadToEnd();
                        }
                    }
                }

                var detail = new StringBuilder();
                detail.AppendLine("업데이트 처리 중 오류가 발생했습니다.");
                detail.AppendLine(ex.Message);

                if (!string.IsNullOrWhiteSpace(responseBody))
                {
                    detail.AppendLine();
                    detail.AppendLine("── 서버 응답 ──────────────────");
                    detail.AppendLine(responseBody);
                }

                MessageBox.Show(this, detail.ToString(),
                    "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 버전 비교: v1이 v2보다 크면 양수, 같으면 0, 작으면 음수 (semver 권장)
        /// </summary>
        private static int CompareVersions(string v1, string v2)
        {
            // Fallback parser: up to three dot-separated integers with unparsable or missing parts
            // as 0, so "1.3.1-beta" becomes [1, 3, 0].
            int[] ToNums(string v)
            {
                if (string.IsNullOrWhiteSpace(v)) return new[] { 0, 0, 0 };
                var parts = v.Split('.');
                int a = (parts.Length > 0 && int.TryParse(parts[0], out int x)) ? x : 0;
                int b = (parts.Length > 1 && int.TryParse(parts[1], out int y)) ? y : 0;
                int c = (parts.Length > 2 && int.TryParse(parts[2], out int z)) ? z : 0;
                return new[] { a, b, c };
            }

            // Version needs two to four numeric parts; "1" or a suffix such as "-beta" throws and
            // uses the fallback. With Version, "1.3" sorts below "1.3.0" because an unset build
            // number counts as lower.
            try
            {
                var a = new Version(v1 ?? "0.0.0");
                var b = new Version(v2 ?? "0.0.0");
                return a.CompareTo(b);
            }
            catch
            {
                var numsA = ToNums(v1);
                var numsB = ToNums(v2);
                for (int i = 0; i < 3; i++)
                {
                    if (numsA[i] != numsB[i])
                    {
                        return (numsA[i] < numsB[i]) ? -1 : 1;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// 서버에서 새로운 버전 정보를 가져옵니다.
        /// </summary>
        private async Task<string> GetNewVersionFromServerAsync()
        {
            // Every failure (timeout, HTTP error or anything else) and a blank answer all become
            // null, which CheckForUpdates reports as unreachable.
            try
            {
                var latestVersion = await UpdateChecker.GetLatestVersionAsync(SERVER_URL, app_name);
                if (string.IsNullOrWhiteSpace(latestVersion))
                {
                    return null;
                }
                return latestVersion;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 업데이트를 위한 외부 GUI 실행 파일을 실행하고 현재 프로그램을 종료합니다.
        /// </summary>
        private void RunGuiUpdater(string appName)
        {
            // Launches update.exe from the program's folder with the app name, version and
            // executable path, after the user confirms, then exits. If the launch fails, it offers
            // to open the download page.
            string curVer = app_ver;

            // 실제 실행 중인 EXE 경로 (디버그 실행/릴리즈 실행 모두 동일하게 동작)
            string curExePath = Application.ExecutablePath;

            // update.exe는 실행 중인 EXE와 같은 폴더의 update.exe를 사용
            string exeFolder = Application.StartupPath;
            // The updater must sit beside the running executable; without it the user is told to
            // reinstall.
            string updateExePath = Path.Combine(exeFolder, "update.exe");
            
            // update.exe가 없으면 오류 메시지 표시 후 리턴
            if (!File.Exists(updateExePath))
            {
                MessageBox.Show("업데이트 모듈(update.exe)을 찾을 수 없습니다.\n\n홈페이지에서 최신 버전을 다시 다운로드해 주세요.", 
                    "업데이트",
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Error);
                return;
            }

            var proceed = MessageBox.Show(this,
                "업데이트 중 오류가 발생할 경우 홈페이지에서 최신 버전을 다시 다운로드해 주세요.\n\n업데이트를 진행하시겠습니까?",
                "업데이트 안내",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Information);
            if (proceed != DialogResult.Yes)
            {
                return;
            }

            try
            {
                // Each argument is quoted, for example "PDF_Overlay" "1.3.1" "<exe path>", so
                // paths with spaces stay one argument.
                var psi = new ProcessStartInfo
                {
                    FileName = updateExePath,
                    Arguments = $"\"{appName}\" \"{curVer}\" \"{curExePath}\"",
                    UseShellExecute = true
                };

                // Exits right after starting the updater without waiting for it; Application.Exit
                // closes the form, so FormClosing still saves settings.
                Process.Start(psi);

                // 모듈 실행 후 본 프로그램 바로 종료
                Application.Exit();
            }
            catch (Exception ex)
            {
                var result = MessageBox.Show(this,
                    $"업데이트 실행 중 오류가 발생했습니다.\n\n{ex.Message}\n\n" +
                    "홈페이지(https://www.vendor-download.example/)에서 최신 버전을 다운로드하여 설치해 주세요.\n\n홈페이지를 열까요?",
                    "업데이트 오류",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Error);
                if (result == DialogResult.Yes)
                {
                    // Any error while opening the download page is ignored because an error dialog
                    // is already shown.
                    try { OpenWithDefaultProgram("https://www.vendor-download.example/"); } catch { }
                }
            }
        }

        /// <summary>
        /// 업데이트 버튼 클릭 시 업데이트 체크
        /// </summary>
        private async void btnUpdate_Click(object sender, EventArgs e)
        {
            // Awaited from an async void handler; CheckForUpdates catches its own errors and shows
            // them.
            await CheckForUpdates();
        }

        /// <summary>
        /// Resets the panel to zero margins, gap and offsets, centre anchor, 100% scale and no
        /// ratio or border. That becomes the template, and every row gets a copy with two-up off,
        /// start page 1 and cleared info columns. The base PDF and the row list stay.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            _suppressOverlayPanelSync = true;
            try
            {
                nudNupMarginTop.Value = 0;
                nudNupMarginBottom.Value = 0;
                nudNupMarginLeft.Value = 0;
                nudNupMarginRight.Value = 0;
                nudNupGap.Value = 0;
                if (cmbAnchor.Items.Count > 0)
                {
                    cmbAnchor.SelectedIndex = 1;
                }
                nudOffsetVertical.Value = 0;
                nudOffsetHorizontal.Value = 0;
                // 100 already lies within the 10 to 1000 range; clamping guards against range
                // changes.
                nudScalePercent.Value = ClampToNumericUpDown(nudScalePercent, 100);
                chkRatio.Checked = false;
                chkDrawLine.Checked = false;

                var template = CapturePerOverlaySettingsFromPanelForTemplate();
                _defaultOverlaySettings = template;

                foreach (DataGridViewRow row in dgvOverlays.Rows)
                {
                    if (row.IsNewRow)
                    {
                        continue;
                    }
                    // Every row gets its own clone so later edits to one row never reach another
                    // row or the template.
                    EnsureRowData(row).Settings = template.Clone();
                    row.Cells[colTwoUpPerFile.Index].Value = false;
                    row.Cells[colStartPage.Index].Value = "1";
                    row.Cells[colOverlayPageCount.Index].Value = null;
                    row.Cells[colBasePagesNeeded.Index].Value = null;
                }

                // Repaints the header checkbox, which is now unchecked because every row was
                // cleared.
                dgvOverlays.InvalidateColumn(colTwoUpPerFile.Index);
                ResetProgressUI();
            }
            finally
            {
                _suppressOverlayPanelSync = false;
            }
        }
    }
}
