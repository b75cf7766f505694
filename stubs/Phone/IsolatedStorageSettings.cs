// Stand-in for Windows Phone's System.IO.IsolatedStorage.IsolatedStorageSettings: not the real
// platform (see README.md). The settings of one app run live in one dictionary, read from a file in
// the storage folder that the phone (PhoneStandIn.Phone) names, and written there by Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        static IsolatedStorageSettings _applicationSettings;
        internal static string Folder = ".";

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        string FilePath { get { return Path.Combine(Folder, "ApplicationSettings.txt"); } }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    _applicationSettings = new IsolatedStorageSettings();
                    _applicationSettings.Read();
                }
                return _applicationSettings;
            }
        }

        // A new app run reads the settings again from the given folder.
        internal static void Reset(string folder)
        {
            Folder = folder;
            _applicationSettings = null;
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        // One line a value: key, type and value, separated by tabs; values keep their exact type.
        public void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(FilePath, _values.Select(v => v.Key + "\t" + v.Value.GetType().Name + "\t" + Convert.ToString(v.Value, CultureInfo.InvariantCulture)));
        }

        void Read()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] parts = line.Split('\t');
                _values[parts[0]] = parts[1] == "Color" ? Color.Parse(parts[2]) : Convert.ChangeType(parts[2], Type.GetType("System." + parts[1]), CultureInfo.InvariantCulture);
            }
        }
    }
}
