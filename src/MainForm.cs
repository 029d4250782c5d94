/*
 * Drives the main window of a desktop checker: a file is chosen by dialog or by dropping it on the
 * drop panel, the diagnosis button runs DiagnosisEngine on that path, and the returned results and
 * summary fill the grid, the environment and score labels, and a read-only text box. The form
 * shares three pieces of state across its handlers: the selected path, the last summary, and a
 * text box built in code. Each grid row carries its DiagnosisResult in Tag, so the row detail view
 * and the consultation report read results back from the grid instead of running the engine again.
 * Choosing a new file clears the stored summary, so the consultation button refuses to run until a
 * new diagnosis completes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ExcelRescueChecker2
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Summary from the last successful diagnosis. It is null before any run, after a failed
        /// run, after Clear, and whenever a new file is chosen; btnRepairRequest_Click checks it to
        /// decide whether results are current.
        /// </summary>
        private DiagnosisSummary currentSummary;
        /// <summary>
        /// Multi-line detail box created in code. It shows either the whole-run summary or the
        /// details of the clicked grid row, whichever was written last.
        /// </summary>
        private TextBox txtSummaryMessage;
        /// <summary>
        /// Full path of the file to diagnose. An empty string means no file is chosen, which
        /// btnStartDiagnosis_Click checks before running.
        /// </summary>
        private string selectedFilePath = "";

        /// <summary>
        /// The designer controls are built first, then the code-built text box, so MainForm_Load
        /// can already write to txtSummaryMessage. The drag handlers are attached here because the
        /// designer setup only sets AllowDrop.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            CreateSummaryMessageBox();

            pnlDropArea.AllowDrop = true;
            pnlDropArea.DragEnter += new DragEventHandler(pnlDropArea_DragEnter);
            pnlDropArea.DragDrop += new DragEventHandler(pnlDropArea_DragDrop);
            this.Resize += new EventHandler(MainForm_Resize);
        }

        /// <summary>
        /// Sets the grid up as a read-only list with single full-row selection and six fixed
        /// columns, then replaces the designer's label texts with the not-yet-diagnosed state.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            dgvResults.AllowUserToAddRows = false;
            dgvResults.AllowUserToDeleteRows = false;
            dgvResults.ReadOnly = true;
            dgvResults.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvResults.MultiSelect = false;
            dgvResults.RowHeadersVisible = false;

            dgvResults.AutoGenerateColumns = false;
            dgvResults.Columns.Clear();

            // Column order matters. btnStartDiagnosis_Click adds row values by position, and the
            // level colouring and btnSave_Click read cells by index 0 to 5, so these six columns
            // must stay in this order.
            dgvResults.Columns.Add("Level", "重要度");
            dgvResults.Columns.Add("Category", "分類");
            dgvResults.Columns.Add("Type", "項目");
            dgvResults.Columns.Add("Message", "内容");
            dgvResults.Columns.Add("Location", "場所");
            dgvResults.Columns.Add("Repair", "対策");

            dgvResults.Columns[0].Width = 80;
            dgvResults.Columns[1].Width = 120;
            dgvResults.Columns[2].Width = 180;
            dgvResults.Columns[3].Width = 350;
            dgvResults.Columns[4].Width = 150;
            dgvResults.Columns[5].Width = 450;
            // Wrapping plus AllCells row sizing lets long message and repair texts grow the row
            // height instead of being clipped.
            dgvResults.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgvResults.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            lblCount.Text = "検出件数：未実行";
            lblScore.Text = "危険度スコア：未診断";
            lblSummary.Text = "総合判定：未診断";
            lblExcelVersion.Text = "Excel：未診断";
            lblBitness.Text = "ビット数：未診断";
            lblOS.Text = "OS：未診断";

            // The text box already exists at this point because the constructor called
            // CreateSummaryMessageBox.
            txtSummaryMessage.Text = "診断を開始してください。";
            currentSummary = null;

            // The null guard at the start of CreateSummaryMessageBox makes this second call return
            // without creating another box.
            CreateSummaryMessageBox();
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Creates the detail text box once and adds it to the form at fixed coordinates. The grid
        /// spans y 281 to 547 (281 + 266), so the box starts 12 px below it at 559 and ends at 837,
        /// just above the bottom buttons at 845.
        /// </summary>
        private void CreateSummaryMessageBox()
        {
            if (txtSummaryMessage != null) return;

            txtSummaryMessage = new TextBox();
            txtSummaryMessage.Name = "txtSummaryMessage";
            txtSummaryMessage.Multiline = true;
            txtSummaryMessage.ReadOnly = true;
            txtSummaryMessage.ScrollBars = ScrollBars.Vertical;
            txtSummaryMessage.WordWrap = true;
            txtSummaryMessage.BorderStyle = BorderStyle.FixedSingle;
            txtSummaryMessage.BackColor = Color.White;
            txtSummaryMessage.ForeColor = Color.FromArgb(40, 40, 40);
            txtSummaryMessage.Font = new Font("Yu Gothic UI", 10F);

            txtSummaryMessage.Location = new Point(32, 559);
            txtSummaryMessage.Size = new Size(1326, 278);

            this.Controls.Add(txtSummaryMessage);
            // BringToFront moves the box to the top of the form's z-order, so no designer control
            // is drawn over it.
            txtSummaryMessage.BringToFront();
        }

        /// <summary>
        /// Fills the text box with the full details of the clicked row. It reads the
        /// DiagnosisResult stored in the row's Tag rather than the displayed cells, so it can show
        /// fields the grid leaves out, such as Cause and Difficulty.
        /// </summary>
        private void dgvResults_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the column header arrive with RowIndex -1 and are ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            DiagnosisResult r = dgvResults.Rows[e.RowIndex].Tag as DiagnosisResult;
            // A row whose Tag does not hold a DiagnosisResult shows nothing and leaves the text
            // box unchanged.
            if (r == null)
            {
                return;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("【検出項目の詳細】");
            sb.AppendLine();

            sb.AppendLine("■ 重要度");
            sb.AppendLine(r.Level);
            sb.AppendLine();

            sb.AppendLine("■ 問題");
            // The customer-facing field is used when it is non-empty. Otherwise the technical
            // Type, or Message on the next section, is shown instead.
            sb.AppendLine(string.IsNullOrEmpty(r.CustomerTitle) ? r.Type : r.CustomerTitle);
            sb.AppendLine();

            sb.AppendLine("■ 現在の状況");
            sb.AppendLine(string.IsNullOrEmpty(r.CustomerMessage) ? r.Message : r.CustomerMessage);
            sb.AppendLine();

            sb.AppendLine("■ 業務への影響");
            // Impact, advice and priority always print, with fixed fallback text when blank;
            // priority falls back to "中". Cause, repair action, repair size, difficulty and
            // location are left out entirely when empty.
            sb.AppendLine(string.IsNullOrEmpty(r.BusinessImpact) ? "現在の業務への影響を確認してください。" : r.BusinessImpact);
            sb.AppendLine();

            if (!string.IsNullOrEmpty(r.Cause))
            {
                sb.AppendLine("■ 主な原因");
                sb.AppendLine(r.Cause);
                sb.AppendLine();
            }

            sb.AppendLine("■ 推奨対応");
            sb.AppendLine(string.IsNullOrEmpty(r.Advice) ? "専門的な確認をおすすめします。" : r.Advice);
            sb.AppendLine();

            if (!string.IsNullOrEmpty(r.RepairAction))
            {
                sb.AppendLine("■ 修正内容");
                sb.AppendLine(r.RepairAction);
                sb.AppendLine();
            }

            sb.AppendLine("■ 修理優先度");
            sb.AppendLine(string.IsNullOrEmpty(r.RepairPriority) ? "中" : r.RepairPriority);
            sb.AppendLine();

            if (!string.IsNullOrEmpty(r.RepairLevel))
            {
                sb.AppendLine("■ 修正規模");
                sb.AppendLine(r.RepairLevel);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(r.Difficulty))
            {
                sb.AppendLine("■ 修理難易度");
                sb.AppendLine(r.Difficulty);
                sb.AppendLine();
            }

            if (!string.IsNullOrEmpty(r.Location))
            {
                sb.AppendLine("■ 検出場所");
                sb.AppendLine(r.Location);
                sb.AppendLine();
            }

            // Only "危険" and "注意" get a closing note. "情報" and any other level end after the last
            // section.
            if (r.Level == "危険")
            {
                sb.AppendLine("────────────────────");
                sb.AppendLine();
                sb.AppendLine("この項目は、業務で継続利用する場合には早めの修正をおすすめします。");
            }
            else if (r.Level == "注意")
            {
                sb.AppendLine("────────────────────");
                sb.AppendLine();
                sb.AppendLine("現在動作していても、Office更新やPC変更時に問題が表面化する可能性があります。");
            }

            txtSummaryMessage.Text = sb.ToString();
            // Clearing the selection and scrolling to the caret brings the view back to the top of
            // the new text.
            txtSummaryMessage.SelectionStart = 0;
            txtSummaryMessage.SelectionLength = 0;
            txtSummaryMessage.ScrollToCaret();
        }


        /// <summary>
        /// The filter lists the same five extensions the drop handler accepts. Choosing a file
        /// clears currentSummary but not the grid, so old rows stay visible while the consultation
        /// button refuses to run until the next diagnosis.
        /// </summary>
        private void btnSelectFile_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "Excelファイル (*.xls;*.xlsx;*.xlsm;*.xlt;*.xltm)|*.xls;*.xlsx;*.xlsm;*.xlt;*.xltm";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                selectedFilePath = openFileDialog1.FileName;
                lblFileName.Text = "選択ファイル：" + Path.GetFileName(selectedFilePath);
                currentSummary = null;
            }
        }

        /// <summary>
        /// Runs the engine on the selected file and fills every output: grid rows, environment
        /// labels, the coloured overall label, counts, score and the summary text. The finally
        /// block restores the cursor whether the run succeeds or throws.
        /// </summary>
        private void btnStartDiagnosis_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(selectedFilePath))
            {
                MessageBox.Show("Excelファイルを選択してください。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                // Clearing the rows and currentSummary before the engine call means a failed run
                // leaves no stale summary attached to the form.
                dgvResults.Rows.Clear();
                currentSummary = null;

                DiagnosisEngine engine = new DiagnosisEngine();
                System.Collections.Generic.List<DiagnosisResult> results = engine.Diagnose(selectedFilePath);
                // The summary is read from the engine after Diagnose returns, so it describes this
                // run.
                DiagnosisSummary summary = engine.Summary;

                currentSummary = summary;

                // Picks the headline issue from "危険" and "注意" results only, ordered by lowest
                // level order, then highest RiskScore. Example: a "注意" at 60 and a "危険" at 10 give
                // the "危険" one, because order 1 beats 2; two "注意" results at 30 and 60 give the
                // one at 60. If none qualify, primaryIssue is null and every headline field below
                // uses its nothing-found wording.
                DiagnosisResult primaryIssue = results
                    .Where(r => r.Level == "危険" || r.Level == "注意")
                    .OrderBy(r => GetLevelOrder(r.Level))
                    .ThenByDescending(r => r.RiskScore)
                    .FirstOrDefault();

                string mainTitle = (primaryIssue == null) ?
                    "重大な問題は検出されませんでした。" :
                    (string.IsNullOrWhiteSpace(primaryIssue.CustomerTitle) ? primaryIssue.Type : primaryIssue.CustomerTitle);

                // Status, cause and recommended action use fixed wording chosen only by whether a
                // headline issue exists. The issue's own text is not used for these three.
                string currentStatus = (primaryIssue == null) ?
                    "重大な互換性・動作上の問題は確認されませんでした。" :
                    "このExcelでは、現在のExcelやWindows環境によって動作に影響する可能性のある問題が検出されています。";

                string businessImpact = (primaryIssue == null) ?
                    "現時点では重大な業務影響は確認されていません。" :
                    (string.IsNullOrWhiteSpace(primaryIssue.BusinessImpact) ? "現時点では重大な業務影響は確認されていません。" : primaryIssue.BusinessImpact);

                string mainCause = (primaryIssue == null) ?
                    "重大な問題は検出されていません。" :
                    "VBAコードとExcelの動作環境の互換性に関係する問題が検出されています。";

                string recommendedAction = (primaryIssue == null) ?
                    "現時点では緊急の修正は必要ありません。" :
                    "詳細なVBAコードの確認と互換性検証が必要です。";

                // Priority, repair size and difficulty come from the headline issue. They fall
                // back to "確認" when its field is blank and to "不要" when there is no headline
                // issue.
                string priority = (primaryIssue == null) ?
                    "不要" :
                    (string.IsNullOrWhiteSpace(primaryIssue.RepairPriority) ? "確認" : primaryIssue.RepairPriority);

                string level = (primaryIssue == null) ?
                    "不要" :
                    (string.IsNullOrWhiteSpace(primaryIssue.RepairLevel) ? "確認" : primaryIssue.RepairLevel);

                string difficulty = (primaryIssue == null) ?
                    "不要" :
                    (string.IsNullOrWhiteSpace(primaryIssue.Difficulty) ? "確認" : primaryIssue.Difficulty);

                string overallResult = summary.OverallResult;

                // Sorts the list in place by the same key as the headline pick: level order, then
                // RiskScore descending. List.Sort is not stable, so results with equal level and
                // score can appear in any order.
                results.Sort(delegate (DiagnosisResult x, DiagnosisResult y)
                {
                    int orderCompare = GetLevelOrder(x.Level).CompareTo(GetLevelOrder(y.Level));

                    if (orderCompare != 0)
                    {
                        return orderCompare;
                    }

                    return y.RiskScore.CompareTo(x.RiskScore);
                });

                foreach (var r in results)
                {
                    string customerTitle = string.IsNullOrEmpty(r.CustomerTitle) ? r.Type : r.CustomerTitle;
                    string customerMessage = string.IsNullOrEmpty(r.CustomerMessage) ? r.Message : r.CustomerMessage;

                    string customerAdvice;

                    // For "危険" and "注意" rows the grid shows one generic advice line, and the
                    // specific repair text appears only in the detail view opened by clicking the
                    // row. Other levels show RepairAction, or Advice when RepairAction is empty.
                    if (r.Level == "危険" || r.Level == "注意")
                    {
                        customerAdvice = "詳細な修正内容の確認と、実際の動作検証が必要です。";
                    }
                    else
                    {
                        customerAdvice = string.IsNullOrEmpty(r.RepairAction) ? r.Advice : r.RepairAction;
                    }

                    // Values are passed by position in column order, and Rows.Add returns the
                    // index of the new row.
                    int index = dgvResults.Rows.Add(
                        r.Level,
                        r.Category,
                        customerTitle,
                        customerMessage,
                        r.Location,
                        customerAdvice
                    );

                    // dgvResults_CellClick and btnRepairRequest_Click later read this Tag to get
                    // the result back.
                    dgvResults.Rows[index].Tag = r;

                    // Only the level cell is coloured. Levels outside the three known values keep
                    // the default cell style.
                    if (r.Level == "危険")
                    {
                        dgvResults.Rows[index].Cells[0].Style.BackColor = Color.Red;
                        dgvResults.Rows[index].Cells[0].Style.ForeColor = Color.White;
                    }
                    else if (r.Level == "注意")
                    {
                        dgvResults.Rows[index].Cells[0].Style.BackColor = Color.Gold;
                        dgvResults.Rows[index].Cells[0].Style.ForeColor = Color.Black;
                    }
                    else if (r.Level == "情報")
                    {
                        dgvResults.Rows[index].Cells[0].Style.BackColor = Color.LightBlue;
                        dgvResults.Rows[index].Cells[0].Style.ForeColor = Color.Black;
                    }
                }

                lblExcelVersion.Text = "Excel：" + summary.ExcelVersion;
                lblBitness.Text = "ビット数：" + summary.Bitness;
                lblOS.Text = "OS：" + summary.OperatingSystem;

                lblSummary.Text = "総合判定：" + overallResult;

                // Any overall value other than the three listed here, including "正常", shows green.
                if (overallResult == "危険")
                {
                    lblSummary.BackColor = Color.Red;
                    lblSummary.ForeColor = Color.White;
                }
                else if (overallResult == "修正推奨")
                {
                    lblSummary.BackColor = Color.Orange;
                    lblSummary.ForeColor = Color.White;
                }
                else if (overallResult == "注意")
                {
                    lblSummary.BackColor = Color.Yellow;
                    lblSummary.ForeColor = Color.Black;
                }
                else
                {
                    lblSummary.BackColor = Color.Green;
                    lblSummary.ForeColor = Color.White;
                }

                lblCount.Text =
                    "危険：" + summary.DangerCount.ToString() + "件" +
                    "　注意：" + summary.WarningCount.ToString() + "件" +
                    "　情報：" + summary.InfoCount.ToString() + "件";

                // The "/ 100" suffix is fixed text, and the score is printed exactly as the engine
                // returns it.
                lblScore.Text = "危険度スコア：" + summary.RiskScore.ToString() + " / 100";

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("【診断サマリー】");
                sb.AppendLine();

                sb.AppendLine("■ Excel環境");
                sb.AppendLine("Excel：" + summary.ExcelVersion);
                sb.AppendLine("ビット数：" + summary.Bitness);
                sb.AppendLine("OS：" + summary.OperatingSystem);
                sb.AppendLine();

                sb.AppendLine("■ 総合判定");
                sb.AppendLine(overallResult);
                sb.AppendLine();

                sb.AppendLine("■ Excel互換性リスク");
                sb.AppendLine("危険度スコア：" + summary.RiskScore.ToString() + " / 100");
                sb.AppendLine("リスクランク：" + summary.RiskRank);
                sb.AppendLine();

                sb.AppendLine("■ 検出状況");
                sb.AppendLine("危険：" + summary.DangerCount.ToString() + "件");
                sb.AppendLine("注意：" + summary.WarningCount.ToString() + "件");
                sb.AppendLine("情報：" + summary.InfoCount.ToString() + "件");
                sb.AppendLine();

                sb.AppendLine("■ 最も重要な問題");
                // Each section goes through SafeText, so a blank value prints the given fallback
                // text instead of an empty line.
                sb.AppendLine(SafeText(mainTitle, "重大な問題は特定されていません。"));
                sb.AppendLine();

                sb.AppendLine("■ 現在の状況");
                sb.AppendLine(SafeText(currentStatus, "診断結果を確認してください。"));
                sb.AppendLine();

                sb.AppendLine("■ 業務への影響");
                sb.AppendLine(SafeText(businessImpact, "業務への影響について確認が必要です。"));
                sb.AppendLine();

                sb.AppendLine("■ 主な原因");
                sb.AppendLine(SafeText(mainCause, "VBAコードおよび関連設定の確認が必要です。"));
                sb.AppendLine();

                sb.AppendLine("■ 推奨する修正");
                sb.AppendLine(SafeText(recommendedAction, "VBAコードを確認し、必要な箇所を修正したうえで動作確認を行います。"));
                sb.AppendLine();

                sb.AppendLine("■ 修理優先度");
                sb.AppendLine(SafeText(priority, "中"));
                sb.AppendLine();

                sb.AppendLine("■ 修正規模");
                sb.AppendLine(SafeText(level, "標準修正"));
                sb.AppendLine();

                sb.AppendLine("■ 修理難易度");
                sb.AppendLine(SafeText(difficulty, "中"));
                sb.AppendLine();

                // The three explanatory blocks below are added for every overall result except
                // "正常".
                if (overallResult != "正常")
                {
                    sb.AppendLine("■ この問題を放置した場合");
                    sb.AppendLine("現在Excelが正常に動作している場合でも、");
                    sb.AppendLine("Office更新・Windows更新・PC変更などをきっかけに、");
                    sb.AppendLine("問題が表面化する可能性があります。");
                    sb.AppendLine();
                    sb.AppendLine("特に古いVBAを使用しているExcelでは、");
                    sb.AppendLine("現在の環境では問題が発生していなくても、");
                    sb.AppendLine("将来の環境変更によって動作しなくなる可能性があります。");
                    sb.AppendLine();
                }

                if (overallResult != "正常")
                {
                    sb.AppendLine("■ 専門的な修正が必要になる可能性");
                    sb.AppendLine("今回検出された問題は、");
                    sb.AppendLine("単純なExcel設定の変更だけでは解決できない可能性があります。");
                    sb.AppendLine();
                    sb.AppendLine("VBAコードの内容、関連する処理、");
                    sb.AppendLine("使用しているExcel環境などを確認したうえで、");
                    sb.AppendLine("必要な箇所を修正し、実際のExcel上で");
                    sb.AppendLine("動作検証を行う必要があります。");
                    sb.AppendLine();
                }

                if (overallResult != "正常")
                {
                    sb.AppendLine("■ 今後も安心して使用するために");
                    sb.AppendLine("既存のExcel業務をすべて作り直す必要があるとは限りません。");
                    sb.AppendLine();
                    sb.AppendLine("VBAの内容を確認し、");
                    sb.AppendLine("問題のある箇所だけを特定して修正することで、");
                    sb.AppendLine("現在の業務処理をできるだけ維持しながら、");
                    sb.AppendLine("互換性や安定性を改善できる可能性があります。");
                    sb.AppendLine();
                }

                sb.AppendLine("────────────────────");
                sb.AppendLine();

                // The engine's recommendation and consultation texts are appended when present.
                // When the consultation text is empty, a fixed invitation is added for any result
                // other than "正常".
                if (!string.IsNullOrEmpty(summary.Recommendation))
                {
                    sb.AppendLine(summary.Recommendation);
                    sb.AppendLine();
                }

                if (!string.IsNullOrEmpty(summary.ConsultationMessage))
                {
                    sb.AppendLine(summary.ConsultationMessage);
                }
                else if (overallResult != "正常")
                {
                    sb.AppendLine("このExcelを今後も安心して使い続けるため、");
                    sb.AppendLine("VBA互換性診断・修正をご検討ください。");
                }

                txtSummaryMessage.Text = sb.ToString();
                txtSummaryMessage.SelectionStart = 0;
                txtSummaryMessage.SelectionLength = 0;
                txtSummaryMessage.ScrollToCaret();

                // The completion dialog is shown only after the text box is filled, so the results
                // are already visible behind it.
                ShowDiagnosisCompleteMessage(overallResult);
            }
            catch (Exception ex)
            {
                // Any exception from the engine or the display steps ends up here. Clearing
                // currentSummary stops the consultation button from using a partial run.
                currentSummary = null;
                MessageBox.Show("診断中にエラーが発生しました。\n\n" + ex.Message, "診断エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the fallback when value is null, empty or whitespace only. For example,
        /// SafeText("  ", "中") gives "中", while SafeText("高", "中") gives "高".
        /// </summary>
        private string SafeText(string value, string defaultValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Chooses the completion dialog text and icon from the overall result. "危険" and "修正推奨" get
        /// the warning icon; "注意" and every other value get the information icon.
        /// </summary>
        private void ShowDiagnosisCompleteMessage(string overallResult)
        {
            if (overallResult == "危険")
            {
                MessageBox.Show(
                    "診断が完了しました。\n\n重要な互換性・動作上の問題が検出されています。\nこのExcelを継続利用する場合は、早めの修正をおすすめします。",
                    "Excel Rescue Checker",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            else if (overallResult == "修正推奨")
            {
                MessageBox.Show(
                    "診断が完了しました。\n\n将来的なトラブルにつながる可能性のある問題が検出されています。\n今後も安心して利用するため、互換性の確認・修正をおすすめします。",
                    "Excel Rescue Checker",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
            else if (overallResult == "注意")
            {
                MessageBox.Show(
                    "診断が完了しました。\n\n現在は利用できる可能性がありますが、将来的な問題につながる要因が確認されました。",
                    "Excel Rescue Checker",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
            else
            {
                MessageBox.Show(
                    "診断が完了しました。\n\n重大な問題は検出されませんでした。",
                    "Excel Rescue Checker",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information
                );
            }
        }

        /// <summary>
        /// Sort key for levels: "危険" is 1, "注意" is 2 and "情報" is 3. Any other value, including
        /// null, gets 4 and sorts last.
        /// </summary>
        private int GetLevelOrder(string level)
        {
            switch (level)
            {
                case "危険": return 1;
                case "注意": return 2;
                case "情報": return 3;
                default: return 4;
            }
        }

        /// <summary>
        /// Returns the form to its startup state. Unlike choosing a new file, it also forgets the
        /// selected path, so the diagnosis button asks for a file again. The label colours are
        /// reset because a diagnosis run sets them.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            dgvResults.Rows.Clear();
            currentSummary = null;

            txtSummaryMessage.Text = "診断を開始してください。";
            txtSummaryMessage.SelectionStart = 0;
            txtSummaryMessage.SelectionLength = 0;

            lblSummary.Text = "総合判定：未診断";
            lblSummary.BackColor = Color.Transparent;
            lblSummary.ForeColor = Color.Black;
            lblCount.Text = "検出件数：未実行";
            lblScore.Text = "危険度スコア：未診断";
            lblExcelVersion.Text = "Excel：未診断";
            lblBitness.Text = "ビット数：未診断";
            lblOS.Text = "OS：未診断";
            lblFileName.Text = "選択ファイル：なし";
            selectedFilePath = "";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving needs at least one grid row, so a run that returned no results cannot be
            // saved.
            if (dgvResults.Rows.Count == 0)
            {
                MessageBox.Show("保存する診断結果がありません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSVファイル (*.csv)|*.csv";
            sfd.FileName = "ExcelRescueChecker_診断結果.csv";

            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            try
            {
                // Passing false overwrites any existing file. Encoding.UTF8 carries a byte-order
                // mark, which StreamWriter writes at the start of the file.
                using (StreamWriter sw = new StreamWriter(sfd.FileName, false, System.Text.Encoding.UTF8))
                {
                    // The header block copies the label texts unquoted, and the table starts after
                    // a blank line.
                    sw.WriteLine("Excel Rescue Checker 診断結果");
                    sw.WriteLine(lblFileName.Text);
                    sw.WriteLine(lblSummary.Text);
                    sw.WriteLine(lblScore.Text);
                    sw.WriteLine(lblCount.Text);
                    sw.WriteLine(lblExcelVersion.Text);
                    sw.WriteLine(lblBitness.Text);
                    sw.WriteLine(lblOS.Text);
                    sw.WriteLine();

                    sw.WriteLine("重要度,分類,診断項目,内容,場所,対策");

                    foreach (DataGridViewRow row in dgvResults.Rows)
                    {
                        // Skips the add-row placeholder if the grid ever shows one; MainForm_Load
                        // turns user row adding off.
                        if (row.IsNewRow) continue;

                        // Cells are read by index, matching the six columns added in
                        // MainForm_Load, and CsvValue quotes every field.
                        sw.WriteLine(
                            CsvValue(row.Cells[0].Value) + "," +
                            CsvValue(row.Cells[1].Value) + "," +
                            CsvValue(row.Cells[2].Value) + "," +
                            CsvValue(row.Cells[3].Value) + "," +
                            CsvValue(row.Cells[4].Value) + "," +
                            CsvValue(row.Cells[5].Value)
                        );
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only file I/O and access errors are caught here; other exceptions leave the
                // handler.
                MessageBox.Show("診断結果を保存できませんでした。\n\n" + ex.Message, "保存エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("診断結果を保存しました。", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Quotes one CSV field. Null becomes an empty quoted field and inner quotes are doubled;
        /// for example, He said "hi" becomes "He said ""hi""". Commas and line breaks stay inside
        /// the quotes.
        /// </summary>
        private string CsvValue(object value)
        {
            string s = (value == null) ? "" : value.ToString();
            s = s.Replace("\"", "\"\"");
            return "\"" + s + "\"";
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Accepts the drag only when it carries files; the extension is checked later, on drop.
        /// </summary>
        private void pnlDropArea_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Uses only the first dropped file and checks its extension, lower-cased, against the same
        /// five extensions as the dialog filter. A rejected file leaves the previous selection
        /// unchanged.
        /// </summary>
        private void pnlDropArea_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (files.Length == 0) return;

            string f = files[0];
            string ext = Path.GetExtension(f).ToLower();

            if (ext != ".xls" && ext != ".xlsx" && ext != ".xlsm" && ext != ".xlt" && ext != ".xltm")
            {
                MessageBox.Show("Excelファイルを指定してください。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            selectedFilePath = f;
            lblFileName.Text = "選択ファイル：" + Path.GetFileName(f);
            // As with the dialog, a new file clears currentSummary while the old grid rows remain.
            currentSummary = null;
        }

        /// <summary>
        /// Builds a plain-text report of the last diagnosis, copies it to the clipboard, shows it
        /// in a dialog, then opens the consultation page in the default browser. It needs both a
        /// stored summary and at least one grid row.
        /// </summary>
        private void btnRepairRequest_Click(object sender, EventArgs e)
        {
            if (currentSummary == null || dgvResults.Rows.Count == 0)
            {
                MessageBox.Show("先にExcelファイルを診断してください。", "Excel Rescue Checker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            DiagnosisSummary summary = currentSummary;

            // Reads the headline issue back from the row Tags. Unlike the diagnosis handler, this
            // does not filter out "情報", so when there are no "危険" or "注意" rows the highest-scoring
            // remaining row is used. The summary's own fields are used only when no row holds a
            // result.
            DiagnosisResult primaryIssue = dgvResults.Rows
                .Cast<DataGridViewRow>()
                .Select(row => row.Tag as DiagnosisResult)
                .Where(result => result != null)
                .OrderBy(result => GetLevelOrder(result.Level))
                .ThenByDescending(result => result.RiskScore)
                .FirstOrDefault();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("【Excel Rescue Checker 診断結果】");
            sb.AppendLine();

            // The stored path is still the diagnosed file here. Every action that changes or
            // clears it also sets currentSummary to null, which the check above rejects.
            sb.AppendLine("対象ファイル：" + Path.GetFileName(selectedFilePath));
            sb.AppendLine();

            // Reusing the label texts makes the report show exactly what the form displays.
            sb.AppendLine(lblSummary.Text);
            sb.AppendLine(lblScore.Text);
            sb.AppendLine(lblCount.Text);
            sb.AppendLine();

            sb.AppendLine("【Excel環境】");
            sb.AppendLine("Excel：" + summary.ExcelVersion);
            sb.AppendLine("ビット数：" + summary.Bitness);
            sb.AppendLine("OS：" + summary.OperatingSystem);
            sb.AppendLine();

            sb.AppendLine("【最も重要な問題】");
            if (primaryIssue != null)
            {
                sb.AppendLine("・" + SafeText(
                    string.IsNullOrWhiteSpace(primaryIssue.CustomerTitle)
                        ? primaryIssue.Type
                        : primaryIssue.CustomerTitle,
                    "診断結果をご確認ください。"
                ));
            }
            else
            {
                sb.AppendLine("・" + SafeText(summary.MainRisk, "診断結果をご確認ください。"));
            }
            sb.AppendLine();

            sb.AppendLine("【現在の状況】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(
                    string.IsNullOrWhiteSpace(primaryIssue.CustomerMessage)
                        ? primaryIssue.Message
                        : primaryIssue.CustomerMessage,
                    "確認が必要です。"
                ));
            }
            else
            {
                sb.AppendLine(SafeText(summary.CustomerMessage, "確認が必要です。"));
            }
            sb.AppendLine();

            sb.AppendLine("【業務への影響】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(primaryIssue.BusinessImpact, "確認が必要です。"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.BusinessImpact, "確認が必要です。"));
            }
            sb.AppendLine();

            sb.AppendLine("【主な原因】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(primaryIssue.Cause, "VBAコードの確認が必要です。"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.MainCause, "VBAコードの確認が必要です。"));
            }
            sb.AppendLine();

            sb.AppendLine("【推奨対応】");
            if (primaryIssue != null)
            {
                // The repair text prefers RepairAction and falls back to Advice, then to the fixed
                // sentence when both are blank.
                string repairText =
                    string.IsNullOrWhiteSpace(primaryIssue.RepairAction)
                        ? primaryIssue.Advice
                        : primaryIssue.RepairAction;

                sb.AppendLine(SafeText(repairText, "VBAコードの確認・修正をおすすめします。"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.RecommendedAction, "VBAコードの確認・修正をおすすめします。"));
            }
            sb.AppendLine();

            sb.AppendLine("【修理優先度】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(primaryIssue.RepairPriority, "中"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.RepairPriority, "中"));
            }
            sb.AppendLine();

            sb.AppendLine("【修正規模】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(primaryIssue.RepairLevel, "標準修正"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.RepairLevel, "標準修正"));
            }
            sb.AppendLine();

            sb.AppendLine("【修理難易度】");
            if (primaryIssue != null)
            {
                sb.AppendLine(SafeText(primaryIssue.Difficulty, "中"));
            }
            else
            {
                sb.AppendLine(SafeText(summary.RepairDifficulty, "中"));
            }
            sb.AppendLine();

            sb.AppendLine("────────────────────");
            sb.AppendLine();
            sb.AppendLine("このExcelの修正について相談したい場合は、");
            sb.AppendLine("上記の診断結果を添えてお問い合わせください。");

            // Clipboard failures of any kind are caught and only reported in the dialog text; the
            // dialog still shows the full report.
            bool copied = false;

            try
            {
                Clipboard.SetText(sb.ToString());
                copied = true;
            }
            catch
            {
                copied = false;
            }

            string copyMessage = copied
                ? "診断結果をクリップボードへコピーしました。"
                : "診断結果のコピーに失敗しました。";

            MessageBox.Show(
                sb.ToString() +
                Environment.NewLine + Environment.NewLine +
                copyMessage +
                Environment.NewLine + Environment.NewLine +
                "お問い合わせ時に貼り付けてご利用ください。",
                "Excel Rescue Checker｜修正相談",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information
            );

            try
            {
                // With UseShellExecute set to true, the shell opens the address with the default
                // handler. A failure is reported as a warning and does not affect the copy already
                // made.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://repair-request.example/",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "修正相談ページを開けませんでした。\n\n" + ex.Message,
                    "Excel Rescue Checker",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                );
            }
        }
    }
}
