/*
 * Opens an Excel workbook in a hidden Excel instance driven through late-bound COM, checks the
 * file, its links, worksheets, VBA references and VBA module source for compatibility and
 * maintenance risks, and returns the findings. Diagnose is the only public method: it runs the
 * file and workbook checks, then the VBA checks, and each check appends DiagnosisResult entries to
 * one shared list. After Excel is closed, NormalizeResults folds entries sharing Category, Type
 * and Level into one entry. CreateSummary then scores the merged list and writes counts, rank,
 * verdict and the top finding's texts into Summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Vbe.Interop;

namespace ExcelRescueChecker2
{
    /// <summary>
    /// Keeps no state besides Summary; each Diagnose call builds its own result list, so one
    /// instance can diagnose several files one after another, with Summary describing only the
    /// latest call.
    /// </summary>
    public class DiagnosisEngine
    {
        /// <summary>
        /// Null until Diagnose has run once; each call assigns a new DiagnosisSummary before any
        /// check, so values from an earlier file never carry over into the next one.
        /// </summary>
        public DiagnosisSummary Summary { get; private set; }

        /// <summary>
        /// Returns the merged findings for filePath. A missing file and any failure raised inside
        /// the try block become 危険 entries instead of exceptions, so the caller always gets a list
        /// and a filled Summary.
        /// </summary>
        public List<DiagnosisResult> Diagnose(string filePath)
        {
            var results = new List<DiagnosisResult>();

            // Created before the try block so the early return and the exception path both reach
            // CreateSummary with a non-null Summary; the version, OS and bitness fields set after
            // the workbook opens also write into this object.
            Summary = new DiagnosisSummary();
            // Declared outside the try block so the finally block sees whichever COM objects were
            // actually created; null means that step never succeeded and nothing needs closing.
            dynamic excelWorkbook = null;
            dynamic excelInstance = null;

            try
            {
                // A missing path returns without starting Excel. Its single 危険 entry still passes
                // through normalization and summary: danger count 1 gives a score of 45, rank C,
                // and overall 注意, because the entry sets neither Impact nor RepairPriority and so
                // is not critical.
                if (!File.Exists(filePath))
                {
                    results.Add(new DiagnosisResult
                    {
                        Level = "危険",
                        Category = "ファイル",
                        Type = "存在確認",
                        Message = "ファイルが存在しません。",
                        Location = filePath,
                        Advice = "対象ファイルを確認してください。",
                        RiskScore = 50
                    });

                    results = NormalizeResults(results);
                    CreateSummary(results);
                    // Returning here still runs the finally block, but both COM variables are
                    // still null, so nothing is closed or quit.
                    return results;
                }

                // Informational entries like this add nothing to the score but still appear in the
                // list and in InfoCount.
                results.Add(new DiagnosisResult
                {
                    Level = "情報",
                    Category = "ファイル",
                    Type = "存在確認",
                    Message = "Excelファイルを確認しました。",
                    Location = Path.GetFileName(filePath),
                    Advice = "診断を開始します。",
                    RiskScore = 0
                });

                // Works on the path alone, before Excel starts, so the old-format notice is
                // recorded even when Excel later fails to open the file.
                CheckFileType(filePath, results);

                // Tries an assembly-qualified .NET type first and falls back to the registered COM
                // ProgID; both calls return null instead of throwing when nothing resolves, and
                // the null check turns that into an exception the catch block records as a 危険
                // entry.
                Type excelType = Type.GetType("Excel.Application, Excel") ?? Type.GetTypeFromProgID("Excel.Application");
                if (excelType == null)
                {
                    throw new Exception("Excel.Applicationを取得できませんでした。");
                }

                // Starts a separate Excel process through COM and keeps it off screen with alert
                // prompts suppressed, since it is driven entirely from code with nobody to answer
                // dialogs.
                excelInstance = Activator.CreateInstance(excelType);
                excelInstance.Visible = false;
                excelInstance.DisplayAlerts = false;
                // msoAutomationSecurityForceDisable: the checked file's macros and open events do not run.
                excelInstance.AutomationSecurity = 3;

                results.Add(new DiagnosisResult
                {
                    Level = "情報",
                    Category = "環境",
                    Type = "Excel起動",
                    Message = "Excelを起動しました。",
                    Location = "",
                    RiskScore = 0
                });

                // Any failure to open the workbook surfaces as an exception and lands in the catch
                // block; entries gathered so far stay in the list.
                excelWorkbook = excelInstance.Workbooks.Open(filePath);

                results.Add(new DiagnosisResult
                {
                    Level = "情報",
                    Category = "ファイル",
                    Type = "オープン確認",
                    Message = "Excelファイルを正常に開きました。",
                    Location = (string)excelWorkbook.Name,
                    RiskScore = 0
                });

                // Both workbook-level checks swallow their own errors, so a failure in either
                // never stops the VBA steps that follow.
                CheckExternalLinks(excelWorkbook, results);
                CheckHiddenSheets(excelWorkbook, results);

                // Read from the running Excel through late binding; the explicit string casts turn
                // the dynamic values into typed strings before they are stored.
                Summary.ExcelVersion = (string)excelInstance.Version;

                Summary.OperatingSystem = (string)excelInstance.OperatingSystem;

                // Reports the bitness of Windows as seen by this process, not the bitness of the
                // Excel instance that was started.
                Summary.Bitness =
                    Environment.Is64BitOperatingSystem
                    ? "64bit"
                    : "32bit";

                // Concatenating the dynamic Version makes the Message expression dynamic; it
                // becomes a string on assignment. Each environment entry has its own Type, so
                // normalization never merges them with each other.
                results.Add(new DiagnosisResult
                {
                    Level = "情報",
                    Category = "環境",
                    Type = "Excelバージョン",
                    Message =
                        "Excel：" +
                        excelInstance.Version,

                    RiskScore = 0
                });

                // OperatingSystem is assigned to Message straight from the dynamic Excel object,
                // without the explicit cast used for Summary.
                results.Add(new DiagnosisResult
                {
                    Level = "情報",
                    Category = "環境",
                    Type = "OS",
                    Message = excelInstance.OperatingSystem,
                    RiskScore = 0
                });

                // If Excel does not allow programmatic access to the VBA project, reading this
                // property throws; the catch block then records a 危険 entry with the COM message
                // and no VBA check runs.
                VBProject vbProject = excelWorkbook.VBProject;

                // Location shows the project's own name here, while the protection entries use the
                // fixed label VBA Project.
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "情報",
                        Category = "VBA",
                        Type = "プロジェクト確認",
                        Message = "VBAプロジェクトを取得しました。",
                        Location = vbProject.Name,
                        RiskScore = 0
                    }
                );

                // Passes the fixed label that becomes the entry's Location; protection is read
                // again just below to decide whether module source can be read.
                CheckVbaProtection(
                    vbProject,
                    "VBA Project",
                    results
                );

                // Runs whatever the protection state; per-reference errors are caught inside
                // CheckReferences, but a failure enumerating the collection itself ends up in the
                // catch block here.
                CheckReferences(vbProject, results);

                // Module source is read only from an unprotected project. A protected one gets a
                // 注意 entry in Category VBA; because its Category and Type differ from the セキュリティ
                // entry CheckVbaProtection already added, normalization keeps both.
                if (vbProject.Protection == vbext_ProtectionType.vbext_pt_NotProtected)
                {
                    AnalyzeVbaCode(vbProject, results);
                }
                else
                {
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",
                            Category = "VBA",
                            Type = "解析制限",
                            Message =
                                "VBAプロジェクトが保護されているためコード解析をスキップしました。",
                            Location = "VBA Project",
                            Advice =
                                "解析する場合は保護解除が必要です。",
                            Impact = "中",
                            Difficulty = "高",
                            RiskScore = 20
                        }
                    );
                }
            }
            catch (Exception ex)
            {
                // Any exception from Excel start-up onward becomes one 危険 entry scored 60 with the
                // raw exception text; earlier entries are kept, so a partial diagnosis is still
                // summarized.
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "危険",
                        Category = "診断",
                        Type = "エラー",
                        Message = ex.Message,
                        Location = "Excel Rescue Checker",
                        Advice =
                            "Excel設定や権限を確認してください。",
                        RiskScore = 60
                    }
                );
            }
            finally
            {
                // Close(false) closes without saving, then Quit ends the instance; errors here are
                // swallowed so cleanup problems cannot replace the results or escape from
                // Diagnose.
                try
                {
                    if (excelWorkbook != null)
                    {
                        excelWorkbook.Close(false);
                    }

                    if (excelInstance != null)
                    {
                        excelInstance.Quit();
                    }
                }
                catch
                {
                }

                // Drops this method's references to the COM objects once they have been closed.
                excelWorkbook = null;
                excelInstance = null;
            }

            // Normalization must precede CreateSummary because the summary counts merged entries:
            // two broken references give two 危険 entries before merging and one after, so the score
            // starts at 45 instead of 65.
            results = NormalizeResults(results);
            CreateSummary(results);

            return results;
        }

        // コード解析

        private void AnalyzeVbaCode(
            VBProject vbProject,
            List<DiagnosisResult> results)
        {
            // Walks every component of the project, reads its whole source once, and hands that
            // same string and the component name to each text check in turn.
            foreach (VBComponent component in vbProject.VBComponents)
            {
                int lineCount =
                    component.CodeModule.CountOfLines;

                if (lineCount <= 0)
                {
                    continue;
                }

                string code =
                    component.CodeModule[1, lineCount];

                // The checks are independent and only append; their order matters only because
                // NormalizeResults keeps the first entry of each Category/Type/Level group as the
                // one others merge into.
                CheckApi(
                    code,
                    component.Name,
                    results);

                CheckDatabase(
                    code,
                    component.Name,
                    results);

                CheckOldConnection(
                    code,
                    component.Name,
                    results);

                CheckActiveX(
                    code,
                    component.Name,
                    results);

                CheckCreateObject(
                    code,
                    component.Name,
                    results);

                CheckShell(
                    code,
                    component.Name,
                    results);

                CheckSelectActivate(
                    code,
                    component.Name,
                    results);

                CheckAutoRun(
                    code,
                    component.Name,
                    results);

                CheckHardCodePath(
                    code,
                    component.Name,
                    results);

                CheckError(
                    code,
                    component.Name,
                    results);
            }
        }

        // VBAの参照設定についての診断

        private void CheckReferences(
            VBProject vbProject,
            List<DiagnosisResult> results)
        {
            // Reports only broken references, one 危険 entry each; they all share Category, Type and
            // Level, so normalization folds them into one entry whose Message lists each reference
            // on its own line after ・ and whose Location lists each name.
            foreach (Reference reference in vbProject.References)
            {
                try
                {
                    bool isBroken = false;

                    try
                    {
                        // An exception while reading IsBroken is taken as broken, so a reference
                        // that cannot even be queried is still reported.
                        isBroken = reference.IsBroken;
                    }
                    catch
                    {
                        // COMエラーや取得失敗の場合
                        isBroken = true;
                    }

                    if (!isBroken)
                        continue;

                    // Fallback label kept when Name itself cannot be read; the empty catch below
                    // leaves it in place.
                    string referenceName = "不明な参照設定";

                    try
                    {
                        referenceName = reference.Name;
                    }
                    catch
                    {
                    }

                    // Level 危険 with Impact 高 and RepairPriority 最優先 is exactly what CreateSummary
                    // treats as critical, so any broken reference forces an overall 危険 verdict.
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "危険",
                            Category = "互換性",
                            Type = "参照設定エラー",
                            CustomerTitle = "Excelが必要な部品を読み込めません",
                            Message =
                                "利用できない参照設定を検出しました：" +
                                referenceName,
                            Location = referenceName,
                            CustomerMessage =
                                "このExcelは動作に必要なライブラリを正しく読み込めない状態です。",
                            BusinessImpact =
                                "マクロ実行時にエラーが発生し、業務処理が停止する可能性があります。",
                            Cause =
                                "作成時に使用したライブラリが現在の環境に存在しません。",
                            Advice =
                                "参照設定とOffice環境を確認してください。",
                            RepairAction =
                                "不要参照削除、代替ライブラリ変更、互換性修正を行います。",
                            Impact = "高",
                            Difficulty = "中",
                            RepairPriority = "最優先",
                            RepairLevel = "標準修正",
                            RiskScore = 50
                        });
                }
                catch (Exception ex)
                {
                    // Reached only if building or adding the entry fails; the loop then moves on
                    // to the next reference.
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",
                            Category = "互換性",
                            Type = "参照確認エラー",
                            Message = ex.Message,
                            Location = "VBA Project",
                            RiskScore = 20
                        });
                }
            }
        }

        // -------------------------
        // API診断
        // -------------------------

        private void CheckApi(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Scans one module for Declare statements, rebuilds statements split with the _ line
            // continuation, and files one entry per distinct API name, taking the first rule that
            // fits: PtrSafe tick counter, missing PtrSafe, handle API with a Long handle
            // parameter, handle API with a Long return, other handle API, any other API.
            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }

            // Declare文の簡易判定
            if (code.IndexOf(
                    "Declare ",
                    StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            // ------------------------------------------------
            // Declare文を1つずつ取得
            // ------------------------------------------------

            string[] lines = Regex.Split(code, "\\r\\n|\\r|\\n");

            // declareList collects finished statements; currentDeclare holds a statement whose
            // last physical line ended with _ and is still waiting for its continuation lines.
            List<string> declareList = new List<string>();
            string currentDeclare = null;

            foreach (string rawLine in lines)
            {
                string trimLine = rawLine.Trim();

                // Lines starting with an apostrophe are VBA comments and lines starting with # are
                // conditional compilation directives; only the directive lines are dropped, so
                // declarations inside both branches of an #If block are still collected.
                if (trimLine.StartsWith("'"))
                    continue;

                if (trimLine.StartsWith("#"))
                    continue;

                // Accepts an optionally scoped Declare of a Function or Sub, with or without
                // PtrSafe, at the start of the trimmed line; other lines count only as
                // continuations.
                bool startDeclare = Regex.IsMatch(
                    trimLine,
                    @"^(?:Private\s+|Public\s+|Friend\s+)?Declare\s+(?:PtrSafe\s+)?(?:Function|Sub)\s+",
                    RegexOptions.IgnoreCase);

                if (startDeclare)
                {
                    // A new Declare while another is still pending flushes the pending one first,
                    // so an unterminated continuation cannot swallow the next statement.
                    if (!string.IsNullOrWhiteSpace(currentDeclare))
                    {
                        declareList.Add(currentDeclare.Trim());
                    }

                    currentDeclare = trimLine;

                    // A single-line declaration is finished at once; one ending in _ stays
                    // pending, with the underscore left in its text.
                    if (!trimLine.EndsWith("_"))
                    {
                        declareList.Add(currentDeclare.Trim());
                        currentDeclare = null;
                    }
                }
                else
                {
                    // Other lines matter only while a declaration is pending and are appended
                    // after a space. Example: a line ending Lib "user32" _ followed by (ByVal hwnd
                    // As LongPtr) As LongPtr becomes one statement, which the later patterns read
                    // as a single line.
                    if (!string.IsNullOrWhiteSpace(currentDeclare))
                    {
                        currentDeclare += " " + trimLine;

                        if (!trimLine.EndsWith("_"))
                        {
                            declareList.Add(currentDeclare.Trim());
                            currentDeclare = null;
                        }
                    }
                }
            }

            // Flushes a declaration whose last line still ended with _ when the module text ran
            // out.
            if (!string.IsNullOrWhiteSpace(currentDeclare))
            {
                declareList.Add(currentDeclare.Trim());
            }

            // API名ごとに1回だけ診断

            HashSet<string> checkedApiNames =
                new HashSet<string>(
                    StringComparer.OrdinalIgnoreCase);

            foreach (string declareLine in declareList)
            {
                if (string.IsNullOrWhiteSpace(declareLine))
                    continue;

                string apiName = "不明";

                // Captures the procedure name after Function or Sub, not the Alias string; a
                // statement without a recognisable name is skipped and produces no entry.
                Match nameMatch = Regex.Match(
                    declareLine,
                    @"Declare\s+(?:PtrSafe\s+)?(?:Function|Sub)\s+([A-Za-z_][A-Za-z0-9_]*)",
                    RegexOptions.IgnoreCase);

                if (!nameMatch.Success)
                    continue;

                apiName = nameMatch.Groups[1].Value;

                // Names compare ignoring case and only the first statement for a name is judged.
                // With an #If VBA7 block holding a PtrSafe FindWindow and a #Else plain
                // FindWindow, the PtrSafe one is judged and the other skipped.
                if (checkedApiNames.Contains(apiName))
                    continue;

                checkedApiNames.Add(apiName);

                // True only when PtrSafe directly follows Declare, separated by whitespace.
                bool hasPtrSafe = Regex.IsMatch(
                    declareLine,
                    @"Declare\s+PtrSafe\s+",
                    RegexOptions.IgnoreCase);

                // カッコ内を取得
                string argumentText = "";

                // Greedy match from the first ( to the last ), so for a whole Declare statement it
                // yields the parameter list; an empty list leaves argumentText empty and
                // hasLongHandleArg false.
                Match argMatch = Regex.Match(
                    declareLine,
                    @"\((.*)\)",
                    RegexOptions.IgnoreCase);

                if (argMatch.Success)
                {
                    argumentText = argMatch.Groups[1].Value;
                }

                // 戻り値 LongPtr

                bool returnLongPtr = Regex.IsMatch(
                    declareLine,
                    @"\)\s*As\s+LongPtr\b",
                    RegexOptions.IgnoreCase);

                // LongLong

                bool returnLongLong = Regex.IsMatch(
                    declareLine,
                    @"\)\s*As\s+LongLong\b",
                    RegexOptions.IgnoreCase);

                // Long

                bool returnLong = Regex.IsMatch(
                    declareLine,
                    @"\)\s*As\s+Long\b",
                    RegexOptions.IgnoreCase);

                //
                // API分類
                //

                bool isTickApi =
                    apiName.Equals(
                        "GetTickCount",
                        StringComparison.OrdinalIgnoreCase)
                    ||
                    apiName.Equals(
                        "GetTickCount64",
                        StringComparison.OrdinalIgnoreCase);

                // Membership of the VBA-side procedure name in the list below, compared ignoring
                // case; an entry point reached only through an Alias under a different VBA name is
                // not in the comparison.
                bool isHandleApi = false;

                string[] handleApiList =
                {
                    "FindWindow",
                    "FindWindowEx",
                    "GetWindow",
                    "GetDlgItem",
                    "GetFocus",
                    "GetDesktopWindow",
                    "GetForegroundWindow",
                    "GetActiveWindow",
                    "GetCapture",
                    "SetCapture",
                    "GetDC",
                    "GetWindowDC",
                    "ReleaseDC",
                    "GetModuleHandle",
                    "GetProcAddress",
                    "LoadLibrary",
                    "LoadLibraryA",
                    "LoadLibraryW",
                    "CreateFile",
                    "CreateFileA",
                    "CreateFileW",
                    "OpenProcess",
                    "OpenThread",
                    "GetCurrentProcess",
                    "GetCurrentThread",
                    "GetWindowLong",
                    "GetWindowLongA",
                    "GetWindowLongW",
                    "SetWindowLong",
                    "SetWindowLongA",
                    "SetWindowLongW",
                    "GetClassLong",
                    "GetClassLongA",
                    "GetClassLongW",
                    "SetClassLong",
                    "SetClassLongA",
                    "SetClassLongW"
                };

                // Linear scan that stops at the first case-insensitive match.
                foreach (string handleApi in handleApiList)
                {
                    if (apiName.Equals(
                            handleApi,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        isHandleApi = true;
                        break;
                    }
                }

                //
                // Long型ハンドル引数があるか
                //

                bool hasLongHandleArg = false;

                // Looks for a parameter named with a handle prefix such as hWnd or hDC plus any
                // suffix, declared As Long. ByVal hwndParent As Long matches; ByVal hWnd As
                // LongPtr does not, since \b fails between Long and Ptr.
                if (!string.IsNullOrWhiteSpace(argumentText))
                {
                    hasLongHandleArg =
                        Regex.IsMatch(
                            argumentText,
                            @"\b(?:hWnd|hwnd|hDC|hdc|hFile|hfile|hModule|hmodule|hProcess|hprocess|hThread|hthread|hInstance|hinstance|hObject|hobject|hKey|hkey|hEvent|hevent)\w*\s+As\s+Long\b",
                            RegexOptions.IgnoreCase);
                }

                //
                // Tick API
                //

                if (isTickApi && hasPtrSafe)
                {
                    // A PtrSafe GetTickCount or GetTickCount64 is judged before every other rule
                    // and gets only a low 注意 entry scored 5; without PtrSafe it falls to the next
                    // rule like any other API.
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",
                            Category = "64bit互換性",
                            Type = "Windows API",

                            CustomerTitle =
                                "Windows APIを使用しています",

                            Message =
                                "PtrSafe対応済みのWindows API " +
                                apiName +
                                " を検出しました。",

                            Location =
                                module +
                                " / API:" +
                                apiName,

                            CustomerMessage =
                                "このExcelではWindows APIが使用されています。" +
                                "PtrSafe対応は確認できているため、" +
                                "このAPI宣言だけで64bit互換性の危険とは判断していません。",

                            BusinessImpact =
                                "通常は大きな問題につながらない可能性がありますが、" +
                                "WindowsやOffice環境変更時には動作確認をおすすめします。",

                            Cause =
                                "Windows APIを利用しているため、" +
                                "Excel以外のWindows機能にも依存しています。",

                            Advice =
                                "現在の64bit Excel環境で実際の動作を確認してください。",

                            RepairAction =
                                "API宣言確認と64bit Excelでの動作確認を行います。",

                            Impact = "低",
                            Difficulty = "低",
                            RepairPriority = "低",
                            RepairLevel = "確認・軽微修正",

                            RiskScore = 5
                        });

                    // Every branch ends with continue, so each distinct API name produces exactly
                    // one entry.
                    continue;
                }

                //
                // PtrSafe未対応
                //

                if (!hasPtrSafe)
                {
                    // Missing PtrSafe is 危険 with Impact 高 and 最優先, which alone makes the overall
                    // verdict 危険. All APIs hitting this rule across modules share one merge key,
                    // so they collapse into a single entry whose Location lists each module /
                    // API:name.
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "危険",

                            Category = "64bit互換性",
                            Type = "Windows API",

                            CustomerTitle =
                                "64bit Excelでマクロが停止する可能性があります",

                            Message =
                                "PtrSafeに対応していないWindows API宣言を検出しました。",

                            Location =
                                module +
                                " / API:" +
                                apiName,

                            CustomerMessage =
                                "このExcelには64bit Excelに対応していない可能性があるWindows API宣言が残っています。" +
                                "64bit Excelではコンパイルエラーやマクロ停止が発生する可能性があります。",

                            BusinessImpact =
                                "Excel起動時やマクロ実行時にエラーが発生し、" +
                                "集計・帳票・データ処理などの業務が停止する可能性があります。",

                            Cause =
                                "Windows API宣言にPtrSafeが指定されていません。",

                            Advice =
                                "Declare文をPtrSafe対応し、引数・戻り値の型を64bit Excelに合わせて確認してください。",

                            RepairAction =
                                "Declare文のPtrSafe対応、引数・戻り値の型確認、必要に応じたLongPtr化、64bit Excelでの動作検証を行います。",

                            Impact = "高",
                            Difficulty = "中",
                            RepairPriority = "最優先",
                            RepairLevel = "互換性修正",

                            RiskScore = 35
                        });

                    continue;
                }

                //
                // PtrSafeあり + ハンドル + Long
                //

                if (isHandleApi &&
                    hasLongHandleArg)
                {
                    // Handle API, PtrSafe present, handle parameter still typed Long. This entry
                    // and the Long-return one below share Type APIハンドル処理 and Level 危険, so they
                    // merge into one entry scored 40.
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "危険",

                            Category = "64bit互換性",
                            Type = "APIハンドル処理",

                            CustomerTitle =
                                "APIハンドル処理が64bit環境で壊れる可能性があります",

                            Message =
                                "ハンドルを受け取るWindows APIの引数にLong型が使用されています。",

                            Location =
                                module +
                                " / API:" +
                                apiName,

                            CustomerMessage =
                                "このExcelはWindowsのハンドルを扱うAPIを使用しています。" +
                                "PtrSafe対応済みでも、ハンドルをLong型で受け取っている場合、" +
                                "64bit Excelでは正常に処理できない可能性があります。",

                            BusinessImpact =
                                "APIを利用する処理が正常に実行されず、特定の操作でマクロが停止する可能性があります。",

                            Cause =
                                "Windows APIのハンドルは64bit環境ではLong型ではなく、" +
                                "LongPtrで扱う必要がある場合があります。",

                            Advice =
                                "APIのハンドル引数がLong型になっていないか確認し、" +
                                "必要に応じてLongPtrへ変更してください。",

                            RepairAction =
                                "API宣言のハンドル引数を確認し、必要に応じてLongPtrへ変更したうえで、64bit Excelで動作検証を行います。",

                            Impact = "高",
                            Difficulty = "高",
                            RepairPriority = "最優先",
                            RepairLevel = "互換性修正",

                            RiskScore = 40
                        });

                    continue;
                }

                //
                // PtrSafeあり + Long + ハンドルを返す戻り値
                //

                if (isHandleApi &&
                    returnLong &&
                    !returnLongPtr &&
                    !returnLongLong)
                {
                    // returnLong holds only for a return of exactly Long, since in As LongPtr or
                    // As LongLong the letter after Long prevents the \b match. Of the handle list,
                    // only this fixed subset counts; GetCurrentProcess, ReleaseDC or the
                    // Get/SetWindowLong family declared As Long are not in it.
                    bool likelyHandleReturn =

                        apiName.Equals(
                            "FindWindow",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "FindWindowEx",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetWindow",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetDlgItem",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetFocus",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetDesktopWindow",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetForegroundWindow",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetActiveWindow",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetCapture",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetDC",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetWindowDC",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetModuleHandle",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "GetProcAddress",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "LoadLibrary",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "LoadLibraryA",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "LoadLibraryW",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "OpenProcess",
                            StringComparison.OrdinalIgnoreCase)
                        ||
                        apiName.Equals(
                            "OpenThread",
                            StringComparison.OrdinalIgnoreCase);

                    // A name outside the subset adds nothing here and falls through to the general
                    // handle rule below.
                    if (likelyHandleReturn)
                    {
                        results.Add(
                            new DiagnosisResult
                            {
                                Level = "危険",

                                Category = "64bit互換性",
                                Type = "APIハンドル処理",

                                CustomerTitle =
                                    "APIハンドル処理が64bit環境で壊れる可能性があります",

                                Message =
                                    "ハンドルを返す可能性があるWindows APIの戻り値にLong型が使用されています。",

                                Location =
                                    module +
                                    " / API:" +
                                    apiName,

                                CustomerMessage =
                                    "このExcelはWindowsのハンドルを扱うAPIを使用しています。" +
                                    "64bit環境でハンドルをLong型で受け取る場合、正常に処理できない可能性があります。",

                                BusinessImpact =
                                    "APIを利用する処理が正常に実行されず、特定の操作でマクロが停止する可能性があります。",

                                Cause =
                                    "64bit環境ではWindowsハンドルをLong型ではなく、" +
                                    "LongPtrで扱う必要がある場合があります。",

                                Advice =
                                    "APIの戻り値がハンドルであるか確認し、必要に応じてLongPtrへ変更してください。",

                                RepairAction =
                                    "API宣言の戻り値・引数を確認し、必要に応じてLongPtrへ変更したうえで、64bit Excelで動作検証を行います。",

                                Impact = "高",
                                Difficulty = "高",
                                RepairPriority = "最優先",
                                RepairLevel = "互換性修正",

                                RiskScore = 40
                            });

                        continue;
                    }
                }

                //
                // PtrSafeあり + ハンドル系API
                //

                if (isHandleApi)
                {
                    //
                    // ハンドルを扱うAPIだが
                    // 宣言から明確な問題は確認できないため
                    // 高リスクではなく確認推奨にする
                    //

                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",

                            Category = "64bit互換性",
                            Type = "Windows API",

                            CustomerTitle =
                                "Windows APIの64bit互換性を確認してください",

                            Message =
                                "ハンドルを扱う可能性があるWindows APIを検出しました。",

                            Location =
                                module +
                                " / API:" +
                                apiName,

                            CustomerMessage =
                                "このExcelではWindows APIが使用されています。" +
                                "今回の宣言から明確な64bit互換性エラーは確認できませんでしたが、" +
                                "APIの用途や実際の戻り値・引数によっては追加確認が必要です。",

                            BusinessImpact =
                                "通常は動作する可能性がありますが、" +
                                "WindowsやOffice環境の変更によってAPI処理に影響する可能性があります。",

                            Cause =
                                "Windows APIはExcel本体以外のWindows機能に依存するためです。",

                            Advice =
                                "現在の64bit Excel環境で実際のAPI処理を確認してください。",

                            RepairAction =
                                "API宣言、戻り値・引数の型、および実際の動作を確認します。",

                            Impact = "中",
                            Difficulty = "中",
                            RepairPriority = "中",
                            RepairLevel = "確認・互換性修正",

                            RiskScore = 10
                        });

                    // Caution entries from this rule, the general rule and the tick rule all use
                    // Category 64bit互換性, Type Windows API and Level 注意, so normalization merges
                    // them into one entry that keeps the highest score, 10, and the first
                    // CustomerTitle seen.
                    continue;
                }

                //
                // PtrSafeあり + 一般API
                //

                results.Add(
                    new DiagnosisResult
                    {
                        Level = "注意",

                        Category = "64bit互換性",
                        Type = "Windows API",

                        CustomerTitle =
                            "Windows APIを使用しているため互換性確認が必要です",

                        Message =
                            "PtrSafe対応済みのWindows API宣言を検出しました。",

                        Location =
                            module +
                            " / API:" +
                            apiName,

                        CustomerMessage =
                            "このExcelではWindows APIが使用されています。" +
                            "PtrSafe対応は確認できましたが、APIの引数や戻り値、" +
                            "Windows環境によっては追加の互換性確認が必要です。",

                        BusinessImpact =
                            "通常は動作する可能性が高いものの、" +
                            "WindowsやOffice環境の変更によってAPI処理に問題が発生する可能性があります。",

                        Cause =
                            "Windows APIはExcel本体以外のWindows機能に依存するためです。",

                        Advice =
                            "APIの引数・戻り値を確認し、現在の64bit Excel環境で動作を確認してください。",

                        RepairAction =
                            "API宣言、引数・戻り値の型、LongPtr使用状況を確認し、必要に応じて互換性修正を行います。",

                        Impact = "中",
                        Difficulty = "中",
                        RepairPriority = "中",
                        RepairLevel = "確認・互換性修正",

                        RiskScore = 10
                    });
            }
        }

        // DBアクセス診断
        private void CheckDatabase(
    string code,
    string module,
    List<DiagnosisResult> results)
        {
            // Substring tests over the whole module text, comments included; the trailing dot
            // means only qualified names such as DAO.Recordset or ADODB.Connection count.
            bool hasDao =
                code.IndexOf(
                    "DAO.",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            bool hasAdo =
                code.IndexOf(
                    "ADODB.",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            // DAO/ADO未使用
            if (!hasDao && !hasAdo)
            {
                return;
            }

            // 接続処理が実際にあるか
            bool hasConnection = false;

            // Any one keyword sets hasConnection. For ADO the words Connection, Command and
            // Recordset are also part of the ADODB type names, so a module that merely declares an
            // ADODB.Connection variable already counts as connecting.
            if (hasDao)
            {
                if (code.IndexOf(
                        "OpenRecordset",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "OpenDatabase",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "CurrentDb",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "Database.OpenRecordset",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hasConnection = true;
                }
            }

            if (hasAdo)
            {
                if (code.IndexOf(
                        ".Open",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "Connection",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "Command",
                        StringComparison.OrdinalIgnoreCase) >= 0
                    ||
                    code.IndexOf(
                        "Recordset",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    hasConnection = true;
                }
            }

            // DAO/ADOはあったが接続確認は弱い場合
            if (!hasConnection)
            {
                // DAO or ADO seen but no access keyword: an informational entry scored 0. Its Type
                // names the library, e.g. both present gives DAO / ADO使用確認, so each combination
                // normalizes as a separate group.
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "情報",
                        Category = "データ互換性",
                        Type =
                            hasDao && hasAdo
                                ? "DAO / ADO使用確認"
                                : hasDao
                                    ? "DAO使用確認"
                                    : "ADO使用確認",

                        CustomerTitle =
                            "DAO / ADOの使用が確認されました",

                        Message =
                            "DAOまたはADOの使用が確認されましたが、" +
                            "このコードから実際のデータ接続処理は明確に確認できませんでした。",

                        Location = module,

                        CustomerMessage =
                            "このExcelではDAOまたはADOが使用されています。" +
                            "ただし、今回確認できたコードだけでは、" +
                            "実際に外部データへ接続している処理までは確認できませんでした。",

                        BusinessImpact =
                            "現時点では、データ接続による重大な業務影響は確認できません。",

                        Cause =
                            "VBAコード内でDAOまたはADOの機能が使用されています。",

                        Advice =
                            "実際のデータ取得・更新処理が存在する場合は、接続先や接続方法を確認してください。",

                        RepairAction =
                            "DAO / ADOの実際の使用箇所と接続処理を確認します。",

                        Impact = "低",
                        Difficulty = "低",
                        RepairPriority = "低",
                        RepairLevel = "確認",

                        RiskScore = 0
                    });

                return;
            }

            // Goes into the Type text of the remaining entries, which keeps DAO, ADO and mixed
            // findings in separate merge groups.
            string dataAccessName;

            if (hasDao && hasAdo)
            {
                dataAccessName = "DAO / ADO";
            }
            else if (hasDao)
            {
                dataAccessName = "DAO";
            }
            else
            {
                dataAccessName = "ADO";
            }

            // Jet系
            bool isJetConnection =
                code.IndexOf(
                    "Microsoft.Jet.OLEDB",
                    StringComparison.OrdinalIgnoreCase) >= 0
                ||
                code.IndexOf(
                    "Jet OLEDB",
                    StringComparison.OrdinalIgnoreCase) >= 0
                ||
                code.IndexOf(
                    "Excel 8.0",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            // ACE系
            bool isAceConnection =
                code.IndexOf(
                    "Microsoft.ACE.OLEDB",
                    StringComparison.OrdinalIgnoreCase) >= 0
                ||
                code.IndexOf(
                    "ACE.OLEDB",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            // Jet接続
            if (isJetConnection)
            {
                // Jet wins over ACE, so a module mentioning both gets only this 注意 entry scored
                // 20, and each module gets at most one entry from this method. CheckOldConnection
                // tests overlapping strings and adds its own 危険 entry under a different Type.
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "注意",
                        Category = "データ互換性",
                        Type = dataAccessName + " / Jet接続",

                        CustomerTitle =
                            "古いデータ接続方式が使用されています",

                        Message =
                            "Microsoft Jet系の古いデータ接続方式を検出しました。",

                        Location = module,

                        CustomerMessage =
                            "このExcelでは古いJet系のデータ接続方式が使用されています。" +
                            "現在動作していても、OfficeやWindows環境の変更によって、" +
                            "データ取得や更新処理に影響が出る可能性があります。",

                        BusinessImpact =
                            "外部データの取得・更新が正常に行えなくなり、" +
                            "集計・帳票・業務処理に影響する可能性があります。",

                        Cause =
                            "古いJet系データ接続方式に依存しています。",

                        Advice =
                            "現在のOffice環境で接続処理が正常に動作するか確認し、" +
                            "必要に応じてACEなどへの移行を検討します。",

                        RepairAction =
                            "接続文字列、参照設定、データ形式を確認し、必要に応じて互換性修正を行います。",

                        Impact = "中",
                        Difficulty = "中",
                        RepairPriority = "高",
                        RepairLevel = "互換性確認・修正",

                        RiskScore = 20
                    });

                return;
            }

            // ACE接続
            if (isAceConnection)
            {
                // ACE entry scored 10. When neither provider text is found, the method falls
                // through to a generic data-access entry scored 15 with RepairPriority 高.
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "注意",
                        Category = "データ互換性",
                        Type = dataAccessName + " / ACE接続",

                        CustomerTitle =
                            "外部データ接続処理が使用されています",

                        Message =
                            "ACE系のデータ接続処理を検出しました。",

                        Location = module,

                        CustomerMessage =
                            "このExcelではACEを使用したデータ接続処理が確認されました。" +
                            "現在の環境では動作していても、OfficeやWindows環境の変更時には、" +
                            "接続先やドライバーの状態によって問題が発生する可能性があります。",

                        BusinessImpact =
                            "データ取得・更新処理に問題が発生すると、" +
                            "集計・帳票・業務処理に影響する可能性があります。",

                        Cause =
                            "外部データへの接続処理がOfficeやデータベース環境に依存しています。",

                        Advice =
                            "現在のOffice環境で実際のデータ取得・更新処理を確認してください。",

                        RepairAction =
                            "接続文字列、ACEドライバー、参照設定、エラー処理を確認します。",

                        Impact = "中",
                        Difficulty = "中",
                        RepairPriority = "中",
                        RepairLevel = "互換性確認",

                        RiskScore = 10
                    });

                return;
            }

            // 実際にデータへアクセスするDAO/ADO
            results.Add(
                new DiagnosisResult
                {
                    Level = "注意",
                    Category = "データ互換性",
                    Type =
                        dataAccessName + "データ接続",

                    CustomerTitle =
                        "外部データ接続処理が使用されています",

                    Message =
                        dataAccessName +
                        "による実際のデータアクセス処理を検出しました。",

                    Location = module,

                    CustomerMessage =
                        "このExcelでは外部データやデータベースへ接続する処理が使用されています。" +
                        "現在動作していても、Office更新・Windows更新・PC変更などによって、" +
                        "接続エラーが発生する可能性があります。",

                    BusinessImpact =
                        "売上集計・在庫管理・請求処理・帳票作成など、" +
                        "データを利用する業務処理が停止する可能性があります。",

                    Cause =
                        "Excel VBAから外部データへ接続する仕組みに依存しているため、" +
                        "Officeやデータベース環境の変更によって互換性問題が発生する場合があります。",

                    Advice =
                        "現在のOffice環境と接続先環境で、実際のデータ取得・更新処理を確認してください。",

                    RepairAction =
                        "DAO/ADOの使用箇所、参照設定、接続文字列、接続先環境、エラー処理を確認します。",

                    Impact = "中",
                    Difficulty = "中",
                    RepairPriority = "高",
                    RepairLevel = "標準修正",

                    RiskScore = 15
                });
        }
        // 旧データ接続診断
        private void CheckOldConnection(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Stays empty unless a pattern is found; the empty string is the no-match signal
            // tested below.
            string connectionType = "";
            string description = "";

            // Patterns are tried in order and the first hit wins. Provider=Microsoft.Jet.OLEDB.4.0
            // contains the first pattern, so it is reported as Microsoft.Jet.OLEDB with
            // description Jet, not as Jet.OLEDB.4.0.
            if (code.IndexOf(
                    "Microsoft.Jet.OLEDB",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                connectionType = "Microsoft.Jet.OLEDB";
                description = "Jet";
            }
            else if (code.IndexOf(
                    "Jet.OLEDB.4.0",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                connectionType = "Jet.OLEDB.4.0";
                description = "Jet 4.0";
            }
            else if (code.IndexOf(
                    "Provider=Microsoft.Jet",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                connectionType = "Provider=Microsoft.Jet";
                description = "Jet";
            }
            else if (code.IndexOf(
                    "Excel 8.0",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                connectionType = "Excel 8.0";
                description = "旧Excel接続";
            }
            else if (code.IndexOf(
                    "Excel 5.0",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                connectionType = "Excel 5.0";
                description = "旧Excel接続";
            }

            if (string.IsNullOrEmpty(connectionType))
                return;

            // One 危険 entry per module with Impact 高 and 最優先, so any match makes the overall
            // verdict 危険; description starts the Cause text.
            results.Add(
                new DiagnosisResult
                {
                    Level = "危険",
                    Category = "データ互換性",
                    Type = "旧データ接続",

                    CustomerTitle =
                        "古いデータ接続方式が残っています",

                    Message =
                        "旧形式の接続設定を検出しました：" +
                        connectionType,

                    Location = module,

                    CustomerMessage =
                        "このExcelには古いデータ接続方式が残っています。" +
                        "現在のPCでは動作していても、OfficeやWindowsの更新、" +
                        "別PCへの移行によってデータ取得ができなくなる可能性があります。",

                    BusinessImpact =
                        "集計・在庫・請求・顧客管理など、データを扱う重要な業務処理が停止する可能性があります。",

                    Cause =
                        description +
                        "など、現在のOffice環境では互換性確認が必要な接続方式が使用されています。",

                    Advice =
                        "現在のOffice環境で接続処理が正常に動作するか確認してください。" +
                        "特に32bitから64bitへの移行時は注意が必要です。",

                    RepairAction =
                        "旧接続方式の確認、ACE対応確認、接続文字列の修正、参照設定確認、データ取得テストを行います。",

                    Impact = "高",
                    Difficulty = "中",
                    RepairPriority = "最優先",
                    RepairLevel = "互換性修正",

                    RiskScore = 30
                });
        }

        // ActiveX診断

        private void CheckActiveX(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Three case-insensitive substring tests over the whole module; any one of them
            // triggers this module's single entry.
            bool hasOleObject =
                code.IndexOf(
                    "OLEObject",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            bool hasActiveX =
                code.IndexOf(
                    "ActiveX",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            bool hasForms =
                code.IndexOf(
                    "MSForms",
                    StringComparison.OrdinalIgnoreCase) >= 0;

            if (!hasOleObject && !hasActiveX && !hasForms)
            {
                return;
            }

            // Label precedence is OLEObject, then MSForms, then ActiveX: a module with both
            // OLEObject and MSForms is labelled OLE / ActiveX. The label changes only Message;
            // Type stays ActiveX, so every module merges into one entry.
            string displayType = "ActiveX";

            if (hasOleObject)
            {
                displayType = "OLE / ActiveX";
            }
            else if (hasForms)
            {
                displayType = "MSForms";
            }

            results.Add(new DiagnosisResult
            {
                Level = "注意",
                Category = "Office互換性",
                Type = "ActiveX",

                CustomerTitle =
            "Excelの操作部品が環境変更で動作しなくなる可能性があります",

                Message =
            displayType +
            "関連処理を検出しました。",

                Location = module,

                CustomerMessage =
            "このExcelにはActiveXやフォーム関連の部品が使用されています。" +
            "Office更新・Windows更新・PC移行などによって、" +
            "ボタンや入力部品が正常に動作しなくなる場合があります。",

                BusinessImpact =
            "入力画面・操作ボタン・検索画面などが使用できなくなり、" +
            "Excelを使った業務処理が止まる可能性があります。",

                Cause =
            "Excel本体だけではなく、OfficeやWindows側の部品・設定にも依存しています。",

                Advice =
            "使用しているActiveX部品と、その利用目的を確認してください。",

                RepairAction =
            "ActiveX部品の種類確認、互換性確認、必要に応じた代替方式への変更、フォーム修正を行います。",

                Impact = "中",
                Difficulty = "中",
                RepairPriority = "高",
                RepairLevel = "標準修正",

                RiskScore = 20
            });
        }

        /// <summary>
        /// Both conditions are plain substring tests: CreateObject must appear somewhere in the
        /// module and a ProgID somewhere, not necessarily as its argument.
        /// </summary>
        private void CheckCreateObject(
    string code,
    string module,
    List<DiagnosisResult> results)
        {
            if (code.IndexOf(
                    "CreateObject",
                    StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            string[] officeObjects =
            {
        "Excel.Application",
        "Word.Application",
        "Access.Application",
        "Outlook.Application",
        "PowerPoint.Application"
    };

            string foundObject = "";

            // First ProgID in array order wins; a module naming both Word.Application and
            // Outlook.Application reports Word only.
            foreach (string officeObject in officeObjects)
            {
                if (code.IndexOf(
                        officeObject,
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foundObject = officeObject;
                    break;
                }
            }

            if (string.IsNullOrEmpty(foundObject))
            {
                return;
            }

            // Strips the .Application suffix for display; foundObject is always one of the array
            // literals, so one branch below always matches.
            string programName = foundObject;

            if (foundObject == "Excel.Application")
            {
                programName = "Excel";
            }
            else if (foundObject == "Word.Application")
            {
                programName = "Word";
            }
            else if (foundObject == "Access.Application")
            {
                programName = "Access";
            }
            else if (foundObject == "Outlook.Application")
            {
                programName = "Outlook";
            }
            else if (foundObject == "PowerPoint.Application")
            {
                programName = "PowerPoint";
            }

            // Excel gets its own Type, Excel外部操作. The other programs share Type Office連携, so when
            // modules name different programs they merge into one entry that keeps the first
            // program's titles and texts.
            if (foundObject == "Excel.Application")
            {
                results.Add(new DiagnosisResult
                {
                    Level = "注意",
                    Category = "外部依存",
                    Type = "Excel外部操作",

                    CustomerTitle =
                        "Excelを外部から起動・操作する処理があります",

                    Message =
                        "CreateObjectによるExcel.Applicationの使用を検出しました。",

                    Location = module,

                    CustomerMessage =
                        "このExcelには、別のExcelを外部から起動・操作する処理があります。" +
                        "PC環境やExcelの設定が変わると、連携処理が正常に動作しなくなる場合があります。",

                    BusinessImpact =
                        "別のExcelファイルを開く処理や、データ転記・帳票作成などの自動処理が停止する可能性があります。",

                    Cause =
                        "Excelを外部から操作する処理が使用されており、ExcelのバージョンやPC環境、ファイル構成などに依存する可能性があります。",

                    Advice =
                        "Excel外部操作の使用箇所、対象ファイル、エラー処理、Excel環境への依存状況を確認してください。",

                    RepairAction =
                        "Excel外部操作処理の確認、エラー処理の改善、環境依存部分の確認、必要に応じたVBA修正と動作検証を行います。",

                    Impact = "中",
                    Difficulty = "中",
                    RepairPriority = "中",
                    RepairLevel = "標準修正",

                    RiskScore = 15
                });

                return;
            }

            results.Add(new DiagnosisResult
            {
                Level = "注意",
                Category = "外部依存",
                Type = "Office連携",

                CustomerTitle =
                    programName +
                    "を外部から起動・操作する処理があります",

                Message =
                    "CreateObjectによる" +
                    programName +
                    "連携を検出しました。",

                Location = module,

                CustomerMessage =
                    "このExcelは" +
                    programName +
                    "を外部から起動・操作しています。" +
                    "PC環境やOffice構成が変わると、連携処理が動かなくなる場合があります。",

                BusinessImpact =
                    programName +
                    "を利用する自動処理が正常に実行できなくなる可能性があります。",

                Cause =
                    programName +
                    "が対象PCに正しくインストールされていることや、そのバージョン・設定などに依存しています。",

                Advice =
                    "連携先の" +
                    programName +
                    "が対象PCに正しくインストールされているか確認してください。",

                RepairAction =
                    "外部Office連携処理の確認、エラー処理追加、環境依存部分の修正を行います。",

                Impact = "中",
                Difficulty = "中",
                RepairPriority = "中",
                RepairLevel = "標準修正",

                RiskScore = 15
            });
        }

        // shell診断
        private void CheckShell(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Any case-insensitive occurrence of Shell in the module, including inside longer
            // identifiers, strings or comments, adds this entry; one per module, later merged into
            // one entry listing the modules.
            if (code.IndexOf(
                    "Shell",
                    StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            results.Add(new DiagnosisResult
            {
                Level = "注意",
                Category = "外部依存",
                Type = "外部プログラム実行",

                CustomerTitle =
            "Excelから外部プログラムを起動しています",

                Message =
            "Shellによる外部プログラム実行処理を検出しました。",

                Location = module,

                CustomerMessage =
            "このExcelはWindows上の別プログラムを起動しています。" +
            "PC変更・ソフトウェア変更・フォルダ変更などによって、" +
            "外部プログラムを起動できなくなる可能性があります。",

                BusinessImpact =
            "自動帳票作成・データ変換・印刷・ファイル処理などの業務自動化処理が途中で停止する可能性があります。",

                Cause =
            "特定のプログラムやファイルパスなど、現在のPC環境に依存している可能性があります。",

                Advice =
            "起動している外部プログラムと、その実行パスを確認してください。",

                RepairAction =
            "実行ファイル・パス確認、設定値の外部化、実行エラーへの対応、環境依存部分の修正を行います。",

                Impact = "中",
                Difficulty = "中",
                RepairPriority = "中",
                RepairLevel = "標準修正",

                RiskScore = 15
            });
        }

        // select activate診断
        private void CheckSelectActivate(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Counts lines, not occurrences: a line holding both .Select and Selection adds one.
            // Lines are split on \r\n and \n only.
            int count = 0;

            string[] lines =
                code.Split(
                    new[] { "\r\n", "\n" },
                    StringSplitOptions.None);

            foreach (string line in lines)
            {
                if (line.IndexOf(
                        ".Select",
                        StringComparison.OrdinalIgnoreCase) >= 0

                    ||

                    line.IndexOf(
                        ".Activate",
                        StringComparison.OrdinalIgnoreCase) >= 0

                    ||

                    line.IndexOf(
                        "Selection",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    count++;
                }
            }

            if (count == 0)
            {
                return;
            }

            // Informational with score 0, so it never raises the summary score; after merging,
            // each module's count appears as its own ・ line in Message.
            results.Add(new DiagnosisResult
            {
                Level = "情報",
                Category = "保守性",
                Type = "画面操作依存",

                CustomerTitle =
            "VBAコードに改善可能な部分があります",

                Message =
            "Select / Activate処理を" +
            count +
            "箇所検出しました。",

                Location = module,

                CustomerMessage =
            "現在動作していても、処理速度低下や環境依存の原因になる場合があります。",

                Advice =
            "直接セル・オブジェクト指定方式への改善を検討できます。",

                RepairAction =
            "コード整理、高速化改善を行います。",

                Impact = "低",
                Difficulty = "中",
                RepairPriority = "低",
                RepairLevel = "改善修正",

                RiskScore = 0
            }
            );
        }

        // fixpath診断
        private void CheckHardCodePath(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Holds the first pattern that matched, not the path text; it only serves as a found
            // flag, and the entry does not say which path was seen.
            string foundPath = "";

            // With IgnoreCase the first pattern matches any drive letter plus colon and backslash,
            // e.g. c:\temp; the second matches two consecutive backslashes as in \\server\share;
            // the last two match C: or D: after a word boundary, with or without a backslash.
            string[] pathPatterns =
            {
        @"[A-Z]:\\",
        @"\\\\",
        @"\bC:",
        @"\bD:"
    };

            foreach (string pattern in pathPatterns)
            {
                if (Regex.IsMatch(
                        code,
                        pattern,
                        RegexOptions.IgnoreCase))
                {
                    foundPath = pattern;
                    break;
                }
            }

            if (string.IsNullOrEmpty(foundPath))
            {
                return;
            }

            results.Add(new DiagnosisResult
            {
                Level = "注意",
                Category = "環境依存",
                Type = "固定ファイルパス",

                CustomerTitle =
            "特定のPCやフォルダに依存した設定があります",

                Message =
            "固定されたファイルパスを検出しました。",

                Location = module,

                CustomerMessage =
            "このExcelには特定のPCやフォルダを前提としたファイルパスが含まれています。" +
            "別のPCへ移行したり、フォルダ構成を変更するとファイルが見つからなくなる可能性があります。",

                BusinessImpact =
            "ファイル読込・保存・帳票作成などの自動処理が停止する可能性があります。",

                Cause =
            "VBAコード内にPC固有のドライブやフォルダ情報が直接記述されています。",

                Advice =
            "利用者ごとに異なる可能性があるファイル場所を確認してください。",

                RepairAction =
            "固定パスの洗い出し、設定値への変更、相対パス・ユーザー選択方式などへの改善を行います。",

                Impact = "中",
                Difficulty = "中",
                RepairPriority = "中",
                RepairLevel = "改善修正",

                RiskScore = 10
            });
        }
        // autorun診断
        private void CheckAutoRun(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            // Only the first of Workbook_Open, Auto_Open and Workbook_Activate found is named;
            // these are substring tests, so a call or comment mentioning the name counts too.
            string runType = "";

            if (code.IndexOf(
                    "Workbook_Open",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                runType = "Workbook_Open";
            }
            else if (code.IndexOf(
                    "Auto_Open",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                runType = "Auto_Open";
            }
            else if (code.IndexOf(
                    "Workbook_Activate",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                runType = "Workbook_Activate";
            }

            if (string.IsNullOrEmpty(runType))
            {
                return;
            }

            // Impact 高 but RepairPriority 高, not 最優先, so this entry alone cannot trigger the
            // critical verdict; in the summary it adds 1 like any other 注意 entry.
            results.Add(new DiagnosisResult
            {
                Level = "注意",
                Category = "起動処理",
                Type = "自動実行マクロ",

                CustomerTitle =
            "Excelを開いたときに自動実行される処理があります",

                Message =
            runType +
            "による自動実行処理を検出しました。",

                Location = module,

                CustomerMessage =
            "このExcelはファイルを開いたときに自動的にマクロを実行します。" +
            "起動処理に問題があると、Excelを開くだけでエラーが発生する可能性があります。",

                BusinessImpact =
            "Excel起動後の業務処理が開始できない、初期設定が完了しないなどの問題につながる可能性があります。",

                Cause =
            "Excel起動時に実行されるVBA処理が存在するため、その中で使用しているファイル・API・外部プログラムなどに問題があると起動時に影響します。",

                Advice =
            "起動時に実行される処理内容を確認してください。",

                RepairAction =
            "Workbook_Open等の処理確認、エラー処理確認、外部依存確認、64bit互換性確認を行います。",

                Impact = "高",
                Difficulty = "中",
                RepairPriority = "高",
                RepairLevel = "標準修正",

                RiskScore = 25
            });
        }
        // error check
        private void CheckError(
            string code,
            string module,
            List<DiagnosisResult> results)
        {
            int count = 0;

            int index = 0;

            // Counts non-overlapping occurrences, ignoring case: after each hit the search
            // restarts just past the matched text.
            while ((index = code.IndexOf(
                    "On Error Resume Next",
                    index,
                    StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                count++;
                index += "On Error Resume Next".Length;
            }

            if (count == 0)
            {
                return;
            }

            // Five or more hits give 注意, Impact 中, priority 中, score 15; fewer stay 情報 with score
            // 5. Since Level is part of the merge key, modules on either side of the threshold end
            // up in two separate entries.
            results.Add(new DiagnosisResult
            {
                Level = count >= 5 ? "注意" : "情報",
                Category = "保守性",
                Type = "エラー処理",

                CustomerTitle =
            "エラーを見逃してしまう可能性のある処理があります",

                Message =
            "On Error Resume Next を " +
            count +
            "箇所検出しました。",

                Location = module,

                CustomerMessage =
            "このExcelには、エラーが発生しても処理を続ける記述があります。" +
            "そのため、問題が発生しても原因が分かりにくくなる場合があります。",

                BusinessImpact =
            "異常が発生しても処理が途中まで進んでしまい、誤った集計結果や処理漏れに気付きにくくなる可能性があります。",

                Cause =
            "VBAのエラーを無視して処理を継続する記述が使用されています。",

                Advice =
            "重要な処理では、エラーを無視するのではなく、" +
            "原因を記録して適切に処理する方式への改善をおすすめします。",

                RepairAction =
            "On Error Resume Next の使用箇所を確認し、" +
            "必要に応じてエラー判定・記録・復旧処理へ改善します。",

                Impact = count >= 5 ? "中" : "低",
                Difficulty = "低",
                RepairPriority = count >= 5 ? "中" : "低",
                RepairLevel = "改善修正",

                RiskScore = count >= 5 ? 15 : 5
            });
        }

        // ファイル診断

        private void CheckFileType(
                    string filePath,
                    List<DiagnosisResult> results)
        {
            // Lower-cased so Book.XLS is treated as .xls; a path without extension yields an empty
            // string and no entry. Only .xls and .xlt are flagged.
            string extension =
                Path.GetExtension(filePath).ToLower();

            // 旧Excel形式
            if (extension == ".xls" || extension == ".xlt")
            {
                results.Add(
                    new DiagnosisResult
                    {
                        Level = "注意",
                        Category = "ファイル構成",
                        Type = "旧Excel形式",
                        Message =
                            "旧Excel形式ファイルです。",
                        Location = extension,
                        CustomerMessage =
                            "古いExcel形式のため、将来的なOffice変更時に影響する可能性があります。",
                        Advice =
                            "xlsxまたはxlsm形式への移行を検討してください。",
                        Impact = "中",
                        Difficulty = "低",
                        RepairPriority = "中",
                        RiskScore = 15
                    });
            }
        }

        private void CheckExternalLinks(
            dynamic workbook,
            List<DiagnosisResult> results)
        {
            // Errors anywhere in this method are swallowed, so link problems never interrupt the
            // rest of Diagnose.
            try
            {
                // Argument 1 asks for links to other Excel workbooks; with none the call yields
                // null and nothing is added.
                object links =
                    workbook.LinkSources(1);

                if (links == null)
                {
                    return;
                }

                // One 注意 entry per link source with its path as Location; all share one merge key,
                // so they become one entry listing each path on its own line.
                foreach (object link in (Array)links)
                {
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",
                            Category = "外部依存",
                            Type = "外部リンク",
                            Message =
                                "外部Excelリンクがあります。",
                            Location = link.ToString(),
                            CustomerMessage =
                                "別ファイルに依存しています。移動や名前変更でリンク切れになる可能性があります。",
                            Advice =
                                "リンク先確認と整理を推奨します。",
                            RepairAction =
                                "リンク修正、不要参照削除を行います。",
                            Impact = "中",
                            Difficulty = "中",
                            RepairPriority = "中",
                            RiskScore = 20
                        });
                }
            }
            catch
            {
            }
        }

        private void CheckHiddenSheets(
            dynamic workbook,
            List<DiagnosisResult> results)
        {
            try
            {
                // Only the Worksheets collection is walked, so chart sheets are not examined. -1
                // is the visible state; hidden and very hidden sheets both differ from it and are
                // reported.
                foreach (dynamic sheet in workbook.Worksheets)
                {
                    if (sheet.Visible != -1)
                    {
                        results.Add(
                            new DiagnosisResult
                            {
                                Level = "情報",
                                Category = "構造",
                                Type = "非表示シート",
                                Message =
                                    "非表示ワークシートがあります。",
                                Location = sheet.Name,
                                CustomerMessage =
                                    "計算用データや設定情報が隠れている可能性があります。",
                                Advice =
                                    "修正前に内容確認を推奨します。",
                                RepairAction =
                                    "不要シート確認、整理を行います。",
                                Impact = "低",
                                Difficulty = "低",
                                RepairPriority = "低",
                                RiskScore = 0
                            });
                    }
                }
            }
            catch
            {
            }
        }
        private void CheckVbaProtection(
    VBProject vbProject,
    string module,
    List<DiagnosisResult> results)
        {
            try
            {
                // module is only the Location label. A failure reading Protection is swallowed
                // here, and Diagnose reads Protection again on its own.
                if (vbProject.Protection !=
                    vbext_ProtectionType.vbext_pt_NotProtected)
                {
                    results.Add(
                        new DiagnosisResult
                        {
                            Level = "注意",
                            Category = "セキュリティ",
                            Type = "VBA保護",
                            Message =
                                "VBAプロジェクトが保護されています。",
                            Location = module,
                            CustomerTitle =
                                "VBAコードが保護されているため詳細診断できません",
                            CustomerMessage =
                                "VBAプロジェクトが保護されているため、一部のコード解析を実行できませんでした。",
                            BusinessImpact =
                                "保護されたコード内部に問題が存在する場合、今回の診断では検出できない可能性があります。",
                            Cause =
                                "VBAプロジェクトに保護が設定されています。",
                            Advice =
                                "詳細診断を行う場合は、VBAプロジェクトの保護状態を確認してください。",
                            RepairAction =
                                "保護状態を確認したうえで、可能な範囲でコード解析・互換性確認を行います。",
                            Impact = "中",
                            Difficulty = "高",
                            RepairPriority = "中",
                            RepairLevel = "解析確認",
                            RiskScore = 20
                        });
                }
            }
            catch
            {
            }
        }

        private void CreateSummary(List<DiagnosisResult> results)
        {
            // Counts by exact Level text 危険, 注意 and 情報 (danger, caution, info); an entry with any
            // other Level is counted nowhere.
            int dangerCount = 0;
            int warningCount = 0;
            int infoCount = 0;

            // Among 危険 and 注意 entries the one with the highest GetRiskPriority becomes the main
            // risk; the strict greater-than lets an earlier entry win a tie, and 情報 entries are
            // never chosen.
            DiagnosisResult mainRiskResult = null;

            // ------------------------------------------------------
            // 件数集計
            // ------------------------------------------------------

            foreach (DiagnosisResult result in results)
            {
                if (result.Level == "危険")
                {
                    dangerCount++;
                }
                else if (result.Level == "注意")
                {
                    warningCount++;
                }
                else if (result.Level == "情報")
                {
                    infoCount++;
                }
            }

            // ------------------------------------------------------
            // 最優先対象を抽出
            // ------------------------------------------------------

            foreach (DiagnosisResult result in results)
            {
                if (result.Level == "危険" ||
                    result.Level == "注意")
                {
                    if (mainRiskResult == null ||
                        GetRiskPriority(result) >
                        GetRiskPriority(mainRiskResult))
                    {
                        mainRiskResult = result;
                    }
                }
            }

            // ------------------------------------------------------
            // 総合リスクスコア算出
            // ------------------------------------------------------

            int riskScore = 0;

            // 危険
            if (dangerCount == 1)
            {
                // Base score depends only on the number of merged 危険 entries: 1 gives 45, 2 gives
                // 65, 3 gives 75, 4 or more 85, none 0.
                riskScore = 45;
            }
            else if (dangerCount == 2)
            {
                riskScore = 65;
            }
            else if (dangerCount == 3)
            {
                riskScore = 75;
            }
            else if (dangerCount >= 4)
            {
                riskScore = 85;
            }

            // 危険内容補正

            int highImpactHighRiskCount = 0;
            // Each bonus of 5 is added once, however many 危険 entries qualify.
            int urgentPriorityCount = 0;

            foreach (DiagnosisResult result in results)
            {
                if (result.Level == "危険")
                {
                    if (result.Impact == "高")
                    {
                        highImpactHighRiskCount++;
                    }

                    if (result.RepairPriority == "最優先")
                    {
                        urgentPriorityCount++;
                    }
                }
            }

            if (highImpactHighRiskCount > 0)
            {
                riskScore += 5;
            }

            if (urgentPriorityCount > 0)
            {
                riskScore += 5;
            }

            // 注意は軽く加算

            int warningAddition =
                warningCount > 10
                ? 10
                : warningCount;

            // Each 注意 entry adds 1, capped at 10. Example: two dangers (65), one of them Impact 高
            // (+5) and 最優先 (+5), three cautions (+3) gives 78, rank D.
            riskScore += warningAddition;

            // 最低値補正

            if (dangerCount > 0 && riskScore < 40)
            {
                riskScore = 40;
            }

            if (dangerCount == 0 &&
                warningCount > 0 &&
                riskScore < 20)
            {
                // With no dangers, any caution lifts the score to at least 20: two cautions give
                // 2, raised to 20, which is rank B and overall 注意.
                riskScore = 20;
            }

            // 上限制限

            if (riskScore > 100)
            {
                // Four or more dangers with both bonuses and ten cautions reach 85+5+5+10=105, cut
                // to 100 here.
                riskScore = 100;
            }

            if (riskScore < 0)
            {
                riskScore = 0;
            }

            // ------------------------------------------------------
            // Summary設定
            // ------------------------------------------------------

            Summary.DangerCount = dangerCount;
            Summary.WarningCount = warningCount;
            Summary.InfoCount = infoCount;

            Summary.RiskScore = riskScore;

            // A～E

            if (riskScore >= 80)
            {
                // Rank bands: 80 and up E, 60 to 79 D, 40 to 59 C, 20 to 39 B, below 20 A.
                Summary.RiskRank =
                    "E：重大なリスク";
            }
            else if (riskScore >= 60)
            {
                Summary.RiskRank =
                    "D：高リスク";
            }
            else if (riskScore >= 40)
            {
                Summary.RiskRank =
                    "C：中リスク";
            }
            else if (riskScore >= 20)
            {
                Summary.RiskRank =
                    "B：軽度リスク";
            }
            else
            {
                Summary.RiskRank =
                    "A：低リスク";
            }

            // ------------------------------------------------------
            // 総合判定
            // ------------------------------------------------------

            bool hasCriticalRisk = false;

            // Critical means one 危険 entry that has both Impact 高 and RepairPriority 最優先; after
            // merging those fields hold the highest values seen in the group.
            foreach (DiagnosisResult result in results)
            {
                if (result.Level == "危険" &&
                    result.Impact == "高" &&
                    result.RepairPriority == "最優先")
                {
                    hasCriticalRisk = true;
                    break;
                }
            }

            // A critical entry forces 危険 whatever the score; otherwise 60 and up is 危険, 20 to 59
            // 注意, below 20 正常. The exception entry alone scores 45 and, lacking Impact, yields 注意.
            if (hasCriticalRisk)
            {
                Summary.OverallResult =
                    "危険";
            }
            else if (riskScore >= 60)
            {
                Summary.OverallResult =
                    "危険";
            }
            else if (riskScore >= 20)
            {
                Summary.OverallResult =
                    "注意";
            }
            else
            {
                Summary.OverallResult =
                    "正常";
            }

            // ------------------------------------------------------
            // 最大リスク
            // ------------------------------------------------------

            if (mainRiskResult != null)
            {
                // MainRisk uses CustomerTitle, else Type; the exception entry has no
                // CustomerTitle, so MainRisk becomes エラー. Each following field falls back to a
                // fixed text when the chosen entry left it empty.
                Summary.MainRisk =
                    !string.IsNullOrEmpty(
                        mainRiskResult.CustomerTitle)
                    ?
                    mainRiskResult.CustomerTitle
                    :
                    mainRiskResult.Type;

                Summary.CustomerMessage =
                    !string.IsNullOrEmpty(
                        mainRiskResult.CustomerMessage)
                    ?
                    mainRiskResult.CustomerMessage
                    :
                    "重大な互換性・動作上の問題は確認されませんでした。";

                Summary.BusinessImpact =
                    !string.IsNullOrEmpty(
                        mainRiskResult.BusinessImpact)
                    ?
                    mainRiskResult.BusinessImpact
                    :
                    "現時点では重大な業務影響は確認されていません。";

                Summary.MainCause =
                    !string.IsNullOrEmpty(
                        mainRiskResult.Cause)
                    ?
                    mainRiskResult.Cause
                    :
                    "重大な問題は検出されていません。";

                // RepairAction is preferred over Advice, with a fixed text when both are empty.
                Summary.RecommendedAction =
                    !string.IsNullOrEmpty(
                        mainRiskResult.RepairAction)
                    ?
                    mainRiskResult.RepairAction
                    :
                    !string.IsNullOrEmpty(
                        mainRiskResult.Advice)
                    ?
                    mainRiskResult.Advice
                    :
                    "現在の環境での利用を継続できます。";

                Summary.RepairPriority =
                    !string.IsNullOrEmpty(
                        mainRiskResult.RepairPriority)
                    ?
                    mainRiskResult.RepairPriority
                    :
                    "低";

                Summary.RepairLevel =
                    !string.IsNullOrEmpty(
                        mainRiskResult.RepairLevel)
                    ?
                    mainRiskResult.RepairLevel
                    :
                    "修正不要";

                Summary.RepairDifficulty =
                    !string.IsNullOrEmpty(
                        mainRiskResult.Difficulty)
                    ?
                    mainRiskResult.Difficulty
                    :
                    "低";
            }
            else
            {
                // No 危険 or 注意 entry at all: every field gets a fixed text and the three repair
                // fields read 不要.
                Summary.MainRisk =
                    "重大な問題は検出されませんでした。";

                Summary.CustomerMessage =
                    "重大な互換性・動作上の問題は確認されませんでした。";

                Summary.BusinessImpact =
                    "現時点では重大な業務影響は確認されていません。";

                Summary.MainCause =
                    "重大な問題は検出されていません。";

                Summary.RecommendedAction =
                    "現時点では緊急の修正は必要ありません。";

                Summary.RepairPriority =
                    "不要";

                Summary.RepairLevel =
                    "不要";

                Summary.RepairDifficulty =
                    "不要";
            }

            // ------------------------------------------------------
            // メッセージ
            // ------------------------------------------------------

            if (Summary.OverallResult == "危険")
            {
                // Recommendation and ConsultationMessage depend only on OverallResult, which has
                // just been set.
                Summary.Recommendation =
                    "重要な互換性・動作上の問題が確認されました。" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "現在動作している場合でも、Office更新・Windows更新・PC変更などをきっかけに、" +
                    "業務処理が停止する可能性があります。" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "早めの専門的な修正・互換性確認をおすすめします。";

                Summary.ConsultationMessage =
                    "このExcelを今後も安心して使い続けるため、VBA互換性診断・修正をご検討ください.";
            }
            else if (Summary.OverallResult == "注意")
            {
                Summary.Recommendation =
                    "現在は利用できる可能性がありますが、将来的なトラブルにつながる要因が確認されました。" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "問題が発生する前の確認・改善をおすすめします。";

                Summary.ConsultationMessage =
                    "重要な業務で使用しているExcelの場合は、早めの改善対応をご検討ください。";
            }
            else
            {
                Summary.Recommendation =
                    "現時点では重大な問題は検出されませんでした。" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "ただし、ExcelやWindowsの更新によって将来的に互換性問題が発生する可能性があります。" +
                    Environment.NewLine +
                    Environment.NewLine +
                    "環境変更やOffice更新を行う前には、再診断をおすすめします。";

                Summary.ConsultationMessage =
                    "現時点では緊急の修正は必要ありませんが、重要な業務で使用しているExcelは、環境変更前の再診断をおすすめします。";
            }

            // Set on every call, whatever the outcome of the diagnosis.
            Summary.CompletionMessage =
                "Excel Rescue Checkerによる診断が完了しました。";
        }
        // 診断結果の優先度計算

        private int GetRiskPriority(DiagnosisResult result)
        {
            // Ranks entries for the main-risk choice: level weight (危険 300, 注意 100) plus RiskScore
            // plus 50 for 最優先 or 30 for 高. A broken reference scores 400, an API handle entry 390,
            // the exception entry 360, so the reference is chosen.
            int score = 0;

            // 判定レベル

            if (result.Level == "危険")
            {
                score += 300;
            }
            else if (result.Level == "注意")
            {
                score += 100;
            }

            // 個別リスクスコア

            score += result.RiskScore;

            // 最優先補正

            if (result.RepairPriority == "最優先")
            {
                score += 50;
            }
            else if (result.RepairPriority == "高")
            {
                score += 30;
            }

            return score;
        }

        // 類似する診断結果を統合する
        private List<DiagnosisResult> NormalizeResults(
            List<DiagnosisResult> results)
        {
            // Groups by exact Category, Type and Level, keeping the first entry of each group as
            // the survivor; the input objects are modified in place. The inner search makes the
            // work grow with the square of the entry count.
            List<DiagnosisResult> mergedResults =
                new List<DiagnosisResult>();

            foreach (DiagnosisResult result in results)
            {
                DiagnosisResult existingResult = null;

                foreach (DiagnosisResult mergedResult in mergedResults)
                {
                    if (mergedResult.Category == result.Category &&
                        mergedResult.Type == result.Type &&
                        mergedResult.Level == result.Level)
                    {
                        existingResult = mergedResult;
                        break;
                    }
                }

                if (existingResult == null)
                {
                    mergedResults.Add(result);
                }
                else
                {
                    // メッセージを追加
                    if (!string.IsNullOrEmpty(result.Message))
                    {
                        // Messages accumulate: the survivor's text, then each later message on a
                        // new line after ・.
                        if (!string.IsNullOrEmpty(existingResult.Message))
                        {
                            existingResult.Message =
                                existingResult.Message +
                                Environment.NewLine +
                                "・" +
                                result.Message;
                        }
                        else
                        {
                            existingResult.Message = result.Message;
                        }
                    }

                    // Location
                    if (!string.IsNullOrEmpty(result.Location))
                    {
                        if (string.IsNullOrEmpty(existingResult.Location))
                        {
                            existingResult.Location = result.Location;
                        }
                        else
                        {
                            // A Location is appended only if it is not already contained, ignoring
                            // case, in the text so far. After Data2, a later Data counts as
                            // present and is dropped, while Data followed by Data2 keeps both.
                            if (existingResult.Location.IndexOf(
                                result.Location,
                                StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                existingResult.Location =
                                    existingResult.Location +
                                    Environment.NewLine +
                                    result.Location;
                            }
                        }
                    }

                    // 最大RiskScoreのみ採用
                    if (result.RiskScore > existingResult.RiskScore)
                    {
                        // RiskScore keeps the maximum of the group; scores are never summed.
                        existingResult.RiskScore = result.RiskScore;
                    }

                    // CustomerTitle
                    if (string.IsNullOrEmpty(
                        existingResult.CustomerTitle) &&
                        !string.IsNullOrEmpty(
                        result.CustomerTitle))
                    {
                        // Descriptive texts are first-non-empty: a later entry only fills a field
                        // the survivor left empty.
                        existingResult.CustomerTitle =
                            result.CustomerTitle;
                    }

                    // CustomerMessage
                    if (string.IsNullOrEmpty(
                        existingResult.CustomerMessage) &&
                        !string.IsNullOrEmpty(
                        result.CustomerMessage))
                    {
                        existingResult.CustomerMessage =
                            result.CustomerMessage;
                    }

                    // BusinessImpact
                    if (string.IsNullOrEmpty(
                        existingResult.BusinessImpact) &&
                        !string.IsNullOrEmpty(
                        result.BusinessImpact))
                    {
                        existingResult.BusinessImpact =
                            result.BusinessImpact;
                    }

                    // Cause
                    if (string.IsNullOrEmpty(
                        existingResult.Cause) &&
                        !string.IsNullOrEmpty(
                        result.Cause))
                    {
                        existingResult.Cause =
                            result.Cause;
                    }

                    // Advice
                    if (string.IsNullOrEmpty(
                        existingResult.Advice) &&
                        !string.IsNullOrEmpty(
                        result.Advice))
                    {
                        existingResult.Advice =
                            result.Advice;
                    }

                    // RepairAction
                    if (string.IsNullOrEmpty(
                        existingResult.RepairAction) &&
                        !string.IsNullOrEmpty(
                        result.RepairAction))
                    {
                        existingResult.RepairAction =
                            result.RepairAction;
                    }

                    // Impact
                    if (GetImpactPriority(result.Impact) >
                        GetImpactPriority(existingResult.Impact))
                    {
                        // Impact, Difficulty and RepairPriority take whichever value ranks higher
                        // through the helpers below; unknown or null values rank 0 and are
                        // replaced by any known one.
                        existingResult.Impact =
                            result.Impact;
                    }

                    // Difficulty
                    if (GetDifficultyPriority(
                        result.Difficulty) >
                        GetDifficultyPriority(
                            existingResult.Difficulty))
                    {
                        existingResult.Difficulty =
                            result.Difficulty;
                    }

                    // RepairPriority
                    if (GetRepairPriority(
                        result.RepairPriority) >
                        GetRepairPriority(
                            existingResult.RepairPriority))
                    {
                        existingResult.RepairPriority =
                            result.RepairPriority;
                    }

                    // RepairLevel
                    if (string.IsNullOrEmpty(
                        existingResult.RepairLevel) &&
                        !string.IsNullOrEmpty(
                        result.RepairLevel))
                    {
                        existingResult.RepairLevel =
                            result.RepairLevel;
                    }
                }
            }

            return mergedResults;
        }

        private int GetImpactPriority(string impact)
        {
            // A null argument reaches default and returns 0, as does any text other than 高, 中 or
            // 低.
            switch (impact)
            {
                case "高":
                    return 3;

                case "中":
                    return 2;

                case "低":
                    return 1;

                default:
                    return 0;
            }
        }

        private int GetDifficultyPriority(
    string difficulty)
        {
            // Same scale as impact; during merging the higher difficulty wins.
            switch (difficulty)
            {
                case "高":
                    return 3;

                case "中":
                    return 2;

                case "低":
                    return 1;

                default:
                    return 0;
            }
        }

        private int GetRepairPriority(
            string priority)
        {
            // 最優先 ranks above 高, so a merged group keeps 最優先 when any member had it.
            switch (priority)
            {
                case "最優先":
                    return 4;

                case "高":
                    return 3;

                case "中":
                    return 2;

                case "低":
                    return 1;

                default:
                    return 0;
            }
        }

        private string GetComponentType(
    VBComponent component)
        {
            // Maps the four listed component kinds to display labels; any other kind, such as an
            // ActiveX designer, returns 不明.
            switch (component.Type)
            {
                case vbext_ComponentType.vbext_ct_StdModule:
                    return "標準モジュール";

                case vbext_ComponentType.vbext_ct_ClassModule:
                    return "クラスモジュール";

                case vbext_ComponentType.vbext_ct_MSForm:
                    return "フォーム";

                case vbext_ComponentType.vbext_ct_Document:
                    return "ドキュメント";

                default:
                    return "不明";
            }
        }
    }
}
