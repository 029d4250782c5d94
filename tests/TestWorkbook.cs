using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;

namespace ExcelRescueChecker2.Tests
{
    /// <summary>
    /// Writes the input workbooks of the tests with EPPlus and runs the engine on them.
    /// </summary>
    internal static class TestWorkbook
    {
        /// <summary>
        /// An .xlsm with one sheet and a standard module Module1, Module2... per code; more adds
        /// sheets, references or a password before it is saved.
        /// </summary>
        public static string Xlsm(string[] codes, Action<ExcelPackage> more = null)
        {
            string path = NewPath(".xlsm");

            using (ExcelPackage package = new ExcelPackage())
            {
                package.Workbook.Worksheets.Add("Sheet1");
                package.Workbook.CreateVBAProject();

                for (int i = 0; i < codes.Length; i++)
                {
                    package.Workbook.VbaProject.Modules.AddModule("Module" + (i + 1)).Code = codes[i];
                }

                more?.Invoke(package);
                package.SaveAs(new FileInfo(path));
            }

            return path;
        }

        public static string NewPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "erc-" + Guid.NewGuid().ToString("N") + extension);
        }

        public static List<DiagnosisResult> Diagnose(string path, out DiagnosisSummary summary)
        {
            DiagnosisEngine engine = new DiagnosisEngine();
            try
            {
                List<DiagnosisResult> results = engine.Diagnose(path);
                summary = engine.Summary;
                return results;
            }
            finally
            {
                File.Delete(path);
            }
        }

        public static List<DiagnosisResult> Diagnose(params string[] codes)
        {
            return Diagnose(Xlsm(codes), out _);
        }
    }
}
