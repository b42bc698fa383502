using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;

namespace garnoren
{
    /// <summary>
    /// Settings and variables, text helpers and the licence check used by the engine's classes.
    /// </summary>
    public static class utility
    {
        private static Random random = new Random();
        // Domains this copy is licensed for; this copy carries none.
        private static readonly string[] licensedDomains = new string[] { };

        /// <summary>
        /// Throws unless this machine's domain is one this copy is licensed for.
        /// </summary>
        public static void ValidateDomainLicense()
        {
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName ?? "";
            if (!licensedDomains.Contains(domain.Trim().ToLower()))
            {
                throw new Exception("This copy of garnoren is not licensed for the domain '" + domain + "' of this machine.");
            }
        }

        /// <summary>
        /// Reads key=value lines; each key becomes a parameter and a variable. Sections, blank
        /// lines and ';' or '#' comments are skipped. A missing file throws.
        /// </summary>
        public static void parseIniFile(string path)
        {
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length.Equals(0) || line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("[") || !line.Contains("="))
                {
                    continue;
                }
                int split = line.IndexOf('=');
                string key = line.Substring(0, split).Trim();
                string value = line.Substring(split + 1).Trim();
                setParameter(key, value);
                setVariable(key, value);
            }
        }

        public static string getParameter(string key)
        {
            string value;
            return parameters.parameterdic.TryGetValue(key, out value) ? value : "";
        }

        public static void setParameter(string key, string value)
        {
            parameters.parameterdic[key] = value;
        }

        public static string getVariable(string key)
        {
            string value;
            return parameters.runtimedic.TryGetValue(key, out value) ? value : "";
        }

        public static void setVariable(string key, string value)
        {
            parameters.runtimedic[key] = value;
        }

        /// <summary>
        /// Replaces each {name} whose variable exists with its value; other braces stay as they are.
        /// </summary>
        public static string replacevariables(string text)
        {
            return Regex.Replace(text, @"\{([^{}]+)\}", m => parameters.runtimedic.ContainsKey(m.Groups[1].Value) ? parameters.runtimedic[m.Groups[1].Value] : m.Value);
        }

        /// <summary>
        /// The digits of the text read as one number; a text without digits throws.
        /// </summary>
        public static int getNumberFromText(string text)
        {
            return int.Parse(new string(text.Where(char.IsDigit).ToArray()));
        }

        /// <summary>
        /// A random number from min to max, both included.
        /// </summary>
        public static int generaterandomnumber(int min, int max)
        {
            return random.Next(min, max + 1);
        }

        public static string generateUniqueString(int length)
        {
            const string letters = "abcdefghijklmnopqrstuvwxyz";
            return new string(Enumerable.Range(0, length).Select(i => letters[random.Next(letters.Length)]).ToArray());
        }

        /// <summary>
        /// "1" gives "1st", "12" gives "12th", "22" gives "22nd".
        /// </summary>
        public static string FormatOrdinalNumber(string number)
        {
            int n = int.Parse(number);
            if ((n % 100) >= 11 && (n % 100) <= 13) { return number + "th"; }
            switch (n % 10)
            {
                case 1: return number + "st";
                case 2: return number + "nd";
                case 3: return number + "rd";
                default: return number + "th";
            }
        }

        public static void pause(float seconds)
        {
            Thread.Sleep((int)(seconds * 1000));
        }

        /// <summary>
        /// Copies every file and folder under source into target, creating target.
        /// </summary>
        public static void copyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);
            foreach (FileInfo file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
            }
            foreach (DirectoryInfo folder in source.GetDirectories())
            {
                copyAll(folder, target.CreateSubdirectory(folder.Name));
            }
        }

        /// <summary>
        /// True when actual equals expected, or contains it when partMatch or the partmatch
        /// modifier is given.
        /// </summary>
        public static bool doesAttributeMatch(string expected, string actual, Dictionary<string, string> dicModifier, bool partMatch)
        {
            if (partMatch || (dicModifier != null && dicModifier.ContainsKey("partmatch")))
            {
                return actual.Contains(expected);
            }
            return actual.Equals(expected);
        }

        public static string getExcelConnectionString(string file)
        {
            if (Path.GetExtension(file).ToLower().Equals(".xls"))
            {
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file + ";Extended Properties=\"Excel 8.0;HDR=YES;IMEX=1\"";
            }
            return "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + file + ";Extended Properties=\"Excel 12.0 Xml;HDR=YES;IMEX=1\"";
        }
    }
}
