using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.VBA;
using Xunit;

namespace ExcelRescueChecker2.Tests
{
    public class DiagnosisEngineTests
    {
        /// <summary>
        /// SingleOrDefault returns null when no result matches, so a test that reads a property of
        /// a missing finding fails with a NullReferenceException; two matching results throw
        /// instead, which also makes the test fail when a finding appears twice.
        /// </summary>
        private static DiagnosisResult Find(List<DiagnosisResult> results, string level, string type)
        {
            return results.SingleOrDefault(r => r.Level == level && r.Type == type);
        }

        [Fact]
        public void MissingFile_GivesOnlyTheExistenceDanger()
        {
            DiagnosisEngine engine = new DiagnosisEngine();

            // The path gets a fresh GUID name and no file is ever written to it, so the engine
            // sees a file that does not exist.
            List<DiagnosisResult> results = engine.Diagnose(TestWorkbook.NewPath(".xlsm"));

            DiagnosisResult only = Assert.Single(results);
            Assert.Equal("危険", only.Level);
            Assert.Equal("存在確認", only.Type);
            Assert.Equal(1, engine.Summary.DangerCount);
            // One existence danger alone is expected to score 45, which maps to rank C, and the
            // overall verdict is the warning level rather than danger.
            Assert.Equal(45, engine.Summary.RiskScore);
            Assert.Equal("C：中リスク", engine.Summary.RiskRank);
            Assert.Equal("注意", engine.Summary.OverallResult);
        }

        [Fact]
        public void Workbook_IsOpenedThroughExcelAndItsVbaDiagnosed()
        {
            // Module1 holds a Declare without PtrSafe, and the ThisWorkbook document module holds
            // Workbook_Open, so one danger and one warning are expected from the two modules.
            string path = TestWorkbook.Xlsm(
                new[] { "Declare Function GetActiveWindow Lib \"user32\" () As Long" },
                p => p.Workbook.CodeModule.Code = "Private Sub Workbook_Open()\r\n    x = 1\r\nEnd Sub\r\n");
            string name = Path.GetFileName(path);
            DiagnosisSummary summary;

            List<DiagnosisResult> results = TestWorkbook.Diagnose(path, out summary);

            Assert.Null(results.FirstOrDefault(r => r.Type == "エラー"));
            Assert.Equal(name, Find(results, "情報", "オープン確認").Location);
            Assert.Equal("Module1 / API:GetActiveWindow", Find(results, "危険", "Windows API").Location);
            Assert.Equal("ThisWorkbook", Find(results, "注意", "自動実行マクロ").Location);
            Assert.Equal(typeof(Excel.Application).Assembly.GetName().Version.ToString(), summary.ExcelVersion);
            Assert.False(string.IsNullOrEmpty(summary.OperatingSystem));
            Assert.Equal(1, summary.DangerCount);
            Assert.Equal(1, summary.WarningCount);
            // One API danger plus one auto-run warning are expected to give a total of 56 and a
            // danger verdict.
            Assert.Equal(56, summary.RiskScore);
            Assert.Equal("危険", summary.OverallResult);
            Assert.Equal("64bit互換性", results.First(r => r.Level == "危険").Category);
        }

        [Theory]
        [InlineData("Declare Function GetActiveWindow Lib \"user32\" () As Long", "危険", "Windows API", 35)]
        [InlineData("Private Declare PtrSafe Function FindWindow Lib \"user32\" _\r\n    (ByVal cls As String, ByVal hWnd As Long) As LongPtr", "危険", "APIハンドル処理", 40)]
        [InlineData("Declare PtrSafe Function GetForegroundWindow Lib \"user32\" () As Long", "危険", "APIハンドル処理", 40)]
        [InlineData("Declare Function GetTickCount Lib \"kernel32\" () As Long", "危険", "Windows API", 35)]
        [InlineData("Declare PtrSafe Function GetTickCount Lib \"kernel32\" () As Long", "注意", "Windows API", 5)]
        [InlineData("Declare PtrSafe Function GetDC Lib \"user32\" (ByVal hwnd As LongPtr) As LongPtr", "注意", "Windows API", 10)]
        [InlineData("Public Declare PtrSafe Sub Sleep Lib \"kernel32\" (ByVal ms As Long)", "注意", "Windows API", 10)]
        public void DeclareRules(string code, string level, string type, int score)
        {
            // The second module is a commented-out Declare, so expecting exactly one 64-bit result
            // also checks that comment lines are not scanned. In the data, the same GetTickCount
            // line scores 35 as a danger without PtrSafe and 5 as a warning with it, and PtrSafe
            // lines that return a window handle as Long are still dangers.
            List<DiagnosisResult> results = TestWorkbook.Diagnose(code, "' Declare Function Commented Lib \"x\" () As Long");

            DiagnosisResult api = Assert.Single(results, r => r.Category == "64bit互換性");
            Assert.Equal(level, api.Level);
            Assert.Equal(type, api.Type);
            Assert.Equal(score, api.RiskScore);
        }

        [Theory]
        [InlineData("Dim cn As New ADODB.Connection\r\ncn.Open \"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=a.mdb\"", "注意", "ADO / Jet接続")]
        [InlineData("Dim cn As New ADODB.Connection\r\ncn.Open \"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=a.accdb\"", "注意", "ADO / ACE接続")]
        [InlineData("Set db = DAO.DBEngine.OpenDatabase(\"a.mdb\")", "注意", "DAOデータ接続")]
        [InlineData("Dim f As DAO.Field", "情報", "DAO使用確認")]
        public void DatabaseRules(string code, string level, string type)
        {
            List<DiagnosisResult> results = TestWorkbook.Diagnose(code);

            // The Jet connection string also matches the old-connection rule that
            // OldConnectionStrings_AreDangers tests, so "旧データ接続" is excluded to leave a single
            // data finding.
            DiagnosisResult data = Assert.Single(results, r => r.Category == "データ互換性" && r.Type != "旧データ接続");
            Assert.Equal(level, data.Level);
            Assert.Equal(type, data.Type);
        }

        [Theory]
        [InlineData("s = \"Provider=Microsoft.Jet.OLEDB.4.0\"", "Microsoft.Jet.OLEDB")]
        [InlineData("s = \"Extended Properties=Excel 5.0\"", "Excel 5.0")]
        public void OldConnectionStrings_AreDangers(string code, string connection)
        {
            DiagnosisResult old = Find(TestWorkbook.Diagnose(code), "危険", "旧データ接続");

            // The message ends with the matched connection fragment, here either the Jet provider
            // name or the Excel 5.0 property.
            Assert.Equal("旧形式の接続設定を検出しました：" + connection, old.Message);
            Assert.Equal(30, old.RiskScore);
        }

        [Theory]
        [InlineData("Dim b As MSForms.CommandButton", "注意", "ActiveX", "MSForms関連処理を検出しました。")]
        [InlineData("Set o = CreateObject(\"Excel.Application\")", "注意", "Excel外部操作", "CreateObjectによるExcel.Applicationの使用を検出しました。")]
        [InlineData("Set o = CreateObject(\"Word.Application\")", "注意", "Office連携", "CreateObjectによるWord連携を検出しました。")]
        [InlineData("Shell \"notepad.exe\"", "注意", "外部プログラム実行", "Shellによる外部プログラム実行処理を検出しました。")]
        [InlineData("Range(\"A1\").Select\r\nSheets(2).Activate\r\nx = 1", "情報", "画面操作依存", "Select / Activate処理を2箇所検出しました。")]
        [InlineData("Sub Auto_Open()\r\nEnd Sub", "注意", "自動実行マクロ", "Auto_Openによる自動実行処理を検出しました。")]
        [InlineData("Workbooks.Open \"\\\\server\\share\\a.xlsx\"", "注意", "固定ファイルパス", "固定されたファイルパスを検出しました。")]
        [InlineData("On Error Resume Next\r\nx = 1", "情報", "エラー処理", "On Error Resume Next を 1箇所検出しました。")]
        [InlineData("On Error Resume Next\r\nOn Error Resume Next\r\nOn Error Resume Next\r\nOn Error Resume Next\r\nOn Error Resume Next", "注意", "エラー処理", "On Error Resume Next を 5箇所検出しました。")]
        public void CodeRules(string code, string level, string type, string message)
        {
            // Each rule is expected on Module1. The counting rules put their count in the message:
            // two Select/Activate lines give 2, and On Error Resume Next is information at one
            // occurrence but a warning at five.
            DiagnosisResult found = Find(TestWorkbook.Diagnose(code), level, type);

            Assert.Equal(message, found.Message);
            Assert.Equal("Module1", found.Location);
        }

        [Fact]
        public void LockedProject_SkipsCodeAnalysis()
        {
            string path = TestWorkbook.Xlsm(
                new[] { "Declare Function GetActiveWindow Lib \"user32\" () As Long" },
                p => p.Workbook.VbaProject.Protection.SetPassword("secret"));

            List<DiagnosisResult> results = TestWorkbook.Diagnose(path, out _);

            Assert.NotNull(Find(results, "注意", "VBA保護"));
            Assert.NotNull(Find(results, "注意", "解析制限"));
            // The 64-bit rule would fire on Module1's Declare, so its absence shows that code
            // analysis is skipped for a locked project.
            Assert.DoesNotContain(results, r => r.Category == "64bit互換性");
        }

        [Fact]
        public void References_AreBrokenWhenTheirLibraryIsMissing()
        {
            // The test assembly's own location is a file that surely exists, giving the one
            // reference whose library can be found.
            string present = typeof(DiagnosisEngineTests).Assembly.Location;
            string path = TestWorkbook.Xlsm(new[] { "x = 1" }, p =>
            {
                ExcelVbaReferenceCollection refs = p.Workbook.VbaProject.References;
                refs.Add(new ExcelVbaReference { Name = "MissingLib", Libid = "*\\G{11111111-0000-0000-0000-000000000001}#1.0#0#/nonexistent/missing.tlb#Missing" });
                refs.Add(new ExcelVbaReference { Name = "PresentLib", Libid = "*\\G{11111111-0000-0000-0000-000000000002}#1.0#0#" + present + "#Present" });
                refs.Add(new ExcelVbaReferenceProject { Name = "OtherBook", Libid = "*\\C/nonexistent/Other.xlsm", LibIdRelative = "*\\COther.xlsm" });
            });

            DiagnosisResult broken = Find(TestWorkbook.Diagnose(path, out _), "危険", "参照設定エラー");

            // The broken references are listed one per line in the order they were added, and
            // splitting on both "\r\n" and "\n" keeps the check independent of the line ending
            // used.
            Assert.Equal(new[] { "MissingLib", "OtherBook" }, broken.Location.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None));
        }

        [Fact]
        public void HiddenSheets_AreReported()
        {
            string path = TestWorkbook.Xlsm(new[] { "x = 1" }, p =>
            {
                p.Workbook.Worksheets.Add("Hidden").Hidden = eWorkSheetHidden.Hidden;
                p.Workbook.Worksheets.Add("VeryHidden").Hidden = eWorkSheetHidden.VeryHidden;
            });

            DiagnosisResult hidden = Find(TestWorkbook.Diagnose(path, out _), "情報", "非表示シート");

            Assert.Equal(new[] { "Hidden", "VeryHidden" }, hidden.Location.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None));
        }

        [Fact]
        public void ExternalLink_IsReportedWithItsTarget()
        {
            // EPPlus writes no external links, so the saved parts are copied into a new file with
            // the link's relationship part beside them.
            string path = TestWorkbook.Xlsm(new[] { "x = 1" });
            // The saved bytes are read into memory first because File.Create on the same path
            // truncates the file that the copy reads from.
            byte[] saved = File.ReadAllBytes(path);
            using (ZipArchive source = new ZipArchive(new MemoryStream(saved)))
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (ZipArchiveEntry entry in source.Entries)
                {
                    using (Stream from = entry.Open())
                    using (Stream to = zip.CreateEntry(entry.FullName).Open())
                    {
                        from.CopyTo(to);
                    }
                }

                using (StreamWriter writer = new StreamWriter(zip.CreateEntry("xl/externalLinks/_rels/externalLink1.xml.rels").Open()))
                {
                    writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath\" Target=\"file:///C:\\Data\\Prices.xlsx\" TargetMode=\"External\"/></Relationships>");
                }
            }

            DiagnosisResult link = Find(TestWorkbook.Diagnose(path, out _), "注意", "外部リンク");

            Assert.Equal("C:\\Data\\Prices.xlsx", link.Location);
        }

        [Fact]
        public void LegacyXls_IsFlaggedThenFailsToOpen()
        {
            string path = TestWorkbook.NewPath(".xls");
            File.WriteAllBytes(path, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0, 0, 0 });

            // EPPlus cannot read these bytes as a workbook, so the Workbook constructor throws;
            // the old-format warning is still expected, along with an error danger and no
            // open-confirmation result.
            List<DiagnosisResult> results = TestWorkbook.Diagnose(path, out _);

            Assert.NotNull(Find(results, "注意", "旧Excel形式"));
            Assert.NotNull(Find(results, "危険", "エラー"));
            Assert.DoesNotContain(results, r => r.Type == "オープン確認");
        }

        [Fact]
        public void LikeFindingsOfTwoModules_AreMerged()
        {
            // The same Shell rule fires in Module1 and Module2.
            List<DiagnosisResult> results = TestWorkbook.Diagnose("Shell \"a.exe\"", "Shell \"b.exe\"");

            DiagnosisResult shell = Assert.Single(results, r => r.Type == "外部プログラム実行");
            // Merged findings join their locations with Environment.NewLine, and the message
            // contains "・", so both hits show in one result.
            Assert.Equal("Module1" + System.Environment.NewLine + "Module2", shell.Location);
            Assert.Contains("・", shell.Message);
        }

        [Theory]
        [InlineData(new[] { "x = 1" }, 0, "A：低リスク", "正常")]
        [InlineData(new[] { "Shell \"a.exe\"" }, 20, "B：軽度リスク", "注意")]
        [InlineData(new[] { "Declare Function GetActiveWindow Lib \"user32\" () As Long", "s = \"Excel 5.0\"" }, 75, "D：高リスク", "危険")]
        [InlineData(new[] { "Declare Function GetActiveWindow Lib \"user32\" () As Long", "s = \"Excel 5.0\"", "Declare PtrSafe Function GetDC Lib \"user32\" (ByVal hDC As Long) As LongPtr", "Shell \"a.exe\"" }, 86, "E：重大なリスク", "危険")]
        public void ScoreRankAndVerdict(string[] codes, int score, string rank, string verdict)
        {
            DiagnosisSummary summary;

            // Each code becomes its own module, and the expected totals map to ranks: 0 is A and
            // normal, 20 is B and warning, 75 is D and danger, and 86 is E and danger.
            TestWorkbook.Diagnose(TestWorkbook.Xlsm(codes), out summary);

            Assert.Equal(score, summary.RiskScore);
            Assert.Equal(rank, summary.RiskRank);
            Assert.Equal(verdict, summary.OverallResult);
        }
    }
}
