// Stand-ins for Paessler.Config and Paessler.Logging, which no registry serves: only the members
// that NetAppOntapAPI calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace Paessler.Config
{
    /// <summary>
    /// Settings by key: Host, port (int), User, Password, https (bool) and Timeout (int, milliseconds).
    /// </summary>
    public class Config
    {
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public static Config Instance { get; } = new Config();

        /// <summary>
        /// The setting under key, or null when it is not set.
        /// </summary>
        public object this[string key]
        {
            get => _settings.TryGetValue(key, out var value) ? value : null;
            set => _settings[key] = value;
        }
    }
}

namespace Paessler.Logging
{
    /// <summary>
    /// Writes one line a message to a writer, the console by default.
    /// </summary>
    public class Logger
    {
        private readonly TextWriter _writer;

        public Logger(TextWriter writer = null)
        {
            _writer = writer ?? Console.Out;
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}");
        }
    }
}
