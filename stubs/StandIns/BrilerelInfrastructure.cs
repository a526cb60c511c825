// Stand-in for Brilerel.Infrastructure, the Brilerel shell's library, which no registry serves.
// Only the members that the module calls, plus what the host example needs.
namespace Brilerel.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;

    public static class Logging
    {
        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(Format(format, args));
        }

        public static void Warn(string format, params object[] args)
        {
            Trace.TraceWarning(Format(format, args));
        }

        static string Format(string format, object[] args)
        {
            return args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }

    /// <summary>The user's settings, one "key=value" line each, kept in Brilerel/settings.txt under the application data folder.</summary>
    public sealed class ConfigurationSettings
    {
        static readonly ConfigurationSettings _default = new ConfigurationSettings(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brilerel", "settings.txt"));

        readonly string _path;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        ConfigurationSettings(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        _values[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
        }

        public static ConfigurationSettings Default
        {
            get { return _default; }
        }

        public T GetValueByKey<T>(string key, T defaultValue)
        {
            lock (_values)
            {
                string value;
                if (!_values.TryGetValue(key, out value))
                {
                    return defaultValue;
                }

                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
        }

        public void SetValueByKey<T>(string key, T value)
        {
            lock (_values)
            {
                _values[key] = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);

                var lines = new List<string>();
                foreach (var pair in _values)
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, lines);
            }
        }
    }

    /// <summary>The application itself; the host registers it and raises Disposing when it closes.</summary>
    public interface IAppClosable
    {
        event EventHandler Disposing;
    }

    public interface IUnloadable
    {
        void Unload();
    }

    public enum IndicationCategory
    {
        Connected,
        Warning,
        Error,
    }

    public sealed class Indication
    {
        public Indication(IndicationCategory category, string title, string text)
        {
            this.Category = category;
            this.Title = title;
            this.Text = text;
        }

        public IndicationCategory Category { get; private set; }

        public string Title { get; private set; }

        public string Text { get; private set; }
    }

    /// <summary>The host's tray icon: an activity animates it, an indication shows a state.</summary>
    public interface ITrayDataService
    {
        void AddActivity(object activity);

        void RemoveActivity(object activity);

        void AddIndication(Indication indication);

        void RemoveIndication(Indication indication);
    }

    public static class OSVersion
    {
        /// <summary>True on Windows 6.2 (Windows 8) or older.</summary>
        public static bool GetIsNotGreater62()
        {
            var os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major * 10 + os.Version.Minor <= 62;
        }
    }
}
