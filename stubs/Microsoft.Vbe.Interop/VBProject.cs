// Stands in for the VBA object library (Microsoft.Vbe.Interop), which no registry serves.
// It holds only the members that Excel Rescue Checker calls; the Excel stand-in (stubs/Excel)
// fills it from a workbook's VBA project.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.Vbe.Interop
{
    public enum vbext_ProtectionType
    {
        vbext_pt_NotProtected = 0,
        vbext_pt_Locked = 1
    }

    public enum vbext_ComponentType
    {
        vbext_ct_StdModule = 1,
        vbext_ct_ClassModule = 2,
        vbext_ct_MSForm = 3,
        vbext_ct_Document = 100
    }

    public class VBProject
    {
        public string Name { get; set; }
        public vbext_ProtectionType Protection { get; set; }
        public List<VBComponent> VBComponents { get; } = new List<VBComponent>();
        public List<Reference> References { get; } = new List<Reference>();
    }

    public class VBComponent
    {
        public string Name { get; set; }
        public vbext_ComponentType Type { get; set; }
        public CodeModule CodeModule { get; set; }
    }

    public class CodeModule
    {
        private readonly string[] lines;

        public CodeModule(string code)
        {
            // A line break at the very end closes the last line and starts no new one.
            string text = Regex.Replace(code ?? "", "(\\r\\n|\\r|\\n)$", "");
            lines = text.Length == 0 ? new string[0] : Regex.Split(text, "\\r\\n|\\r|\\n");
        }

        public int CountOfLines
        {
            get { return lines.Length; }
        }

        /// <summary>
        /// The lines from startLine (1-based) on, count of them, joined by CRLF as the VBA editor
        /// holds them.
        /// </summary>
        public string this[int startLine, int count]
        {
            get { return string.Join("\r\n", lines, startLine - 1, count); }
        }
    }

    public class Reference
    {
        public string Name { get; set; }
        public bool IsBroken { get; set; }
    }
}
