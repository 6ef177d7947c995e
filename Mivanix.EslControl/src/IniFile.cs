/*
 * Loads an INI-style text file when constructed, building a map of sections that each map names to
 * values. Callers can read entries and change existing ones, and Dispose writes the whole map back
 * to the same path if any Set changed a value. All lines are read before parsing starts, and blank
 * lines and lines starting with '#' are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivanix.EslControl
{
    class IniFile : IDisposable
    {
        private string iniFilename;
        private bool isModified = false;

        public IniFile(string IniFile)
        {
            iniFilename = IniFile;
            List<string> Retval = new List<string>(100);

            SectionEnty CurrentSection = null;
            string SectionName = "";
            using (System.IO.StreamReader reader = new System.IO.StreamReader(IniFile))
            {
                for (;;)
                {
                    string str = reader.ReadLine();
                    if (str == null)
                        break;
                    Retval.Add(str);
                }
            }

            foreach (string line in Retval)
            {
                if (string.IsNullOrEmpty(line) || line.Trim().StartsWith("#"))
                    continue;

                // A line is a section header when '[' comes before ']'; with neither bracket both
                // indexes are -1, so the line is parsed as a name=value pair.
                if (line.IndexOf('[') < line.IndexOf(']'))
                {
                    SectionName = line.Trim(new char[] { '[', ']' });
                    // A repeated section header reopens the existing section, so its later entries
                    // merge into it.
                    if (!Data.ContainsKey(SectionName))
                    {
                        CurrentSection = new SectionEnty();
                        Data.Add(SectionName, CurrentSection);
                    }
                    else
                    {
                        CurrentSection = Data[SectionName];
                    }
                }
                else
                {
                    // Only the text between the first and second '=' becomes the value, with
                    // surrounding spaces and double quotes trimmed off it.
                    string[] tokens = line.Split('=');
                    if (CurrentSection != null)
                    {
                        // A bare name with no '=' is stored with an empty value; a name already
                        // present in the section makes Dictionary.Add throw.
                        if (tokens.Length == 1)
                            CurrentSection.Add(tokens[0].Trim(), "");
                        if (tokens.Length < 2)
                            continue;
                        CurrentSection.Add(tokens[0].Trim(), tokens[1].Trim().Trim('"'));
                    }
                    else
                    {
                        // Entries that appear before any section header make construction fail.
                        throw new System.IO.InvalidDataException(string.Format("No section defined for data {0}", tokens[0]));
                    }
                }
            }
        }

        private void Save()
        {
            // Rewrites the file from the in-memory map in enumeration order as "name = value"
            // lines, so comments, blank lines and stripped quotes are not kept.
            if (isModified)
            {
                Trace.WriteLine(string.Format("Saving INI {0}", iniFilename));
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(iniFilename))
                {
                    sw.NewLine = Environment.NewLine;
                    for (int I = 0; I < Data.Count; I++)
                    {
                        string sectionName = Data.Keys.ElementAt(I);
                        SectionEnty d = Data.Values.ElementAt(I);
                        sw.WriteLine($"[{sectionName}]");
                        foreach (KeyValuePair<string, string> kvp in d)
                            sw.WriteLine($"{kvp.Key} = {kvp.Value}");
                    }
                }
            }
        }

        private class SectionEnty : Dictionary<string, string>
        {
            public SectionEnty()
            {
            }
        }

        private Dictionary<string, SectionEnty> Data = new Dictionary<string, SectionEnty>();

        /// <summary>
        /// Throws KeyNotFoundException when the section or name is missing.
        /// </summary>
        public string Get(string Section, string Name)
        {
            return Data[Section][Name];
        }

        public void Set(string Section, string Name, string Value)
        {
            // Only names already loaded can change; an unknown section or name is ignored, and
            // setting an equal value leaves the file unmarked.
            if (Data.ContainsKey(Section) && Data[Section].ContainsKey(Name))
            {
                if (Data[Section][Name] != Value)
                {
                    Data[Section][Name] = Value;
                    isModified = true;
                }
            }
        }

        public void Dispose()
        {
            if (isModified)
                Save();
        }
    }
}
