// Stands in for Excel's Workbook and Worksheet: the members that Excel Rescue Checker calls,
// read from the workbook file through EPPlus 4.5.3.3 (external links straight from its parts).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Vbe.Interop;
using OfficeOpenXml;
using OfficeOpenXml.VBA;

namespace Excel
{
    public class Workbook
    {
        // The type libraries that this stand-in itself provides to a VBA project.
        private static readonly string[] ProvidedLibraries = { "VBA", "Excel", "stdole", "Office" };

        private readonly string path;
        private ExcelPackage package;

        /// <summary>
        /// Reads the file; a legacy binary workbook or a file that is no workbook throws here.
        /// </summary>
        public Workbook(string filename)
        {
            path = filename;
            package = new ExcelPackage(new FileInfo(filename));
        }

        public string Name
        {
            get { return Path.GetFileName(path); }
        }

        public List<Worksheet> Worksheets
        {
            get
            {
                return package.Workbook.Worksheets
                    .Select(sheet => new Worksheet(sheet.Name, sheet.Hidden))
                    .ToList();
            }
        }

        /// <summary>
        /// The paths of the workbooks that the external links point to (Excel's xlExcelLinks,
        /// 1), or null where there are none.
        /// </summary>
        public object LinkSources(int type)
        {
            List<string> links = new List<string>();

            using (ZipArchive zip = new ZipArchive(File.OpenRead(path)))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (!entry.FullName.StartsWith("xl/externalLinks/_rels/", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    using (Stream stream = entry.Open())
                    {
                        foreach (XElement relationship in XDocument.Load(stream).Root.Elements())
                        {
                            string target = (string)relationship.Attribute("Target");
                            if (target != null && target.StartsWith("file:///", StringComparison.OrdinalIgnoreCase))
                            {
                                target = target.Substring("file:///".Length);
                            }

                            links.Add(target);
                        }
                    }
                }
            }

            return links.Count == 0 ? null : links.ToArray();
        }

        public VBProject VBProject
        {
            get
            {
                VBProject project = new VBProject();
                ExcelVbaProject vba = package.Workbook.VbaProject;
                if (vba == null)
                {
                    return project;
                }

                project.Name = vba.Name;
                project.Protection = vba.Protection.VisibilityState
                    ? vbext_ProtectionType.vbext_pt_NotProtected
                    : vbext_ProtectionType.vbext_pt_Locked;

                foreach (ExcelVBAModule module in vba.Modules)
                {
                    project.VBComponents.Add(new VBComponent
                    {
                        Name = module.Name,
                        Type = ComponentType(module.Type),
                        CodeModule = new CodeModule(module.Code)
                    });
                }

                foreach (ExcelVbaReference reference in vba.References)
                {
                    project.References.Add(new Reference
                    {
                        Name = reference.Name,
                        IsBroken = IsBroken(reference)
                    });
                }

                return project;
            }
        }

        public void Close(bool saveChanges)
        {
            // Nothing is ever written back, so saveChanges has nothing to save.
            if (package != null)
            {
                package.Dispose();
                package = null;
            }
        }

        private static vbext_ComponentType ComponentType(eModuleType type)
        {
            switch (type)
            {
                case eModuleType.Module: return vbext_ComponentType.vbext_ct_StdModule;
                case eModuleType.Class: return vbext_ComponentType.vbext_ct_ClassModule;
                case eModuleType.Designer: return vbext_ComponentType.vbext_ct_MSForm;
                default: return vbext_ComponentType.vbext_ct_Document;
            }
        }

        /// <summary>
        /// A reference is broken when its library cannot be found on this machine. A project
        /// reference's libid is *\C (or *\D) and the project's path; a type library's is
        /// *\G{guid}#version#lcid#path#description.
        /// </summary>
        private static bool IsBroken(ExcelVbaReference reference)
        {
            string libid = reference.Libid ?? "";

            if (reference is ExcelVbaReferenceProject)
            {
                return !File.Exists(libid.Length > 3 ? libid.Substring(3) : libid);
            }

            if (ProvidedLibraries.Contains(reference.Name, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            string[] parts = libid.Split('#');
            return parts.Length < 4 || !File.Exists(parts[3]);
        }
    }

    public class Worksheet
    {
        public Worksheet(string name, eWorkSheetHidden hidden)
        {
            Name = name;
            Visible = hidden == eWorkSheetHidden.Visible ? -1 : hidden == eWorkSheetHidden.Hidden ? 0 : 2;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Excel's XlSheetVisibility: -1 visible, 0 hidden, 2 very hidden.
        /// </summary>
        public int Visible { get; private set; }
    }
}
