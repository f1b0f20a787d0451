/*
 * Stores each reader as a Reader element with Name, IP and SelectedFREQ attributes in
 * ReaderConfig.xml in the program's base directory. Saving rewrites the whole file from the given
 * list; loading maps each element back to a VM_Reader.
 */
using DorsaLor.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DorsaLor.Util
{
    /// <summary>
    /// Keeps the readers' name, address and selected frequencies in one XML file beside the
    /// program.
    /// </summary>
    public class XMLHandler
    {
        public static string ReaderConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReaderConfig.xml");

        public static List<VM_Reader> LoadReaderConfig()
        {
            // No file yet means no readers, not an error.
            if (!File.Exists(ReaderConfigFile))
            {
                return new List<VM_Reader>();
            }
            // A missing attribute reads as null through the string cast.
            return XDocument.Load(ReaderConfigFile).Root.Elements("Reader").Select(e => new VM_Reader
            {
                ReaderName = (string)e.Attribute("Name"),
                ReaderIP = (string)e.Attribute("IP"),
                ReaderSelectedFREQ = (string)e.Attribute("SelectedFREQ")
            }).ToList();
        }

        public static void SaveReaderConfig(List<VM_Reader> readers)
        {
            // Null values are written as empty strings, so they load back as "" rather than null.
            new XElement("Readers", readers.Select(r => new XElement("Reader",
                new XAttribute("Name", r.ReaderName ?? ""),
                new XAttribute("IP", r.ReaderIP ?? ""),
                new XAttribute("SelectedFREQ", r.ReaderSelectedFREQ ?? "")))).Save(ReaderConfigFile);
        }
    }
}
