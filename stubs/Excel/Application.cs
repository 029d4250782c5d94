// Stands in for Excel, which these machines lack (and Mono has no COM to reach it): the members
// of Excel.Application that Excel Rescue Checker calls. Workbooks are read from the file itself
// through EPPlus 4.5.3.3.
using System;

namespace Excel
{
    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public int AutomationSecurity { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// The stand-in's own assembly version, since it is not Excel.
        /// </summary>
        public string Version
        {
            get { return typeof(Application).Assembly.GetName().Version.ToString(); }
        }

        public string OperatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public void Quit()
        {
            // There is no Excel process to end; each workbook releases its file in Close.
        }
    }

    public class Workbooks
    {
        public Workbook Open(string filename)
        {
            return new Workbook(filename);
        }
    }
}
