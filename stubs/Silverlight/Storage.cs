// Stand-in for Silverlight's IsolatedStorageSettings and XmlXapResolver. The settings are saved to
// a file in a folder that the host names (SILVERLIGHT_STORAGE, else the user's local data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly string _file;

        private IsolatedStorageSettings(string folder)
        {
            _file = Path.Combine(folder, "ApplicationSettings.txt");
            if (!File.Exists(_file)) { return; }
            foreach (string line in File.ReadAllLines(_file))
            {
                string[] parts = line.Split('\t');
                _values[parts[0]] = parts[1] == "bool" ? bool.Parse(parts[2])
                    : parts[1] == "int" ? int.Parse(parts[2], CultureInfo.InvariantCulture)
                    : (object)parts[2];
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings(Folder)); }
        }

        /// <summary>
        /// The folder that holds the settings file; changing it reads that folder's settings anew.
        /// </summary>
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SILVERLIGHT_STORAGE");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SilverlightHost")
                    : folder;
            }
            set
            {
                Environment.SetEnvironmentVariable("SILVERLIGHT_STORAGE", value);
                _applicationSettings = null;
            }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key) { return _values.ContainsKey(key); }
        public void Add(string key, object value) { _values.Add(key, value); }
        public bool Remove(string key) { return _values.Remove(key); }

        /// <summary>
        /// Silverlight serializes each value so that it keeps its type, but this stub writes every
        /// value as text tagged bool, int or string, so a value of any other type (a double, say)
        /// is read back as a string.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in _values)
            {
                string type = pair.Value is bool ? "bool" : pair.Value is int ? "int" : "string";
                lines.Add(pair.Key + "\t" + type + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
            File.WriteAllLines(_file, lines);
        }
    }
}

namespace System.Xml
{
    /// <summary>
    /// Resolves addresses inside the application package, here the application's folder.
    /// </summary>
    public class XmlXapResolver : XmlUrlResolver { }
}
