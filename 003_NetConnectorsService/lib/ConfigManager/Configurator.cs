/*
 * The constructor reads and deserializes the file once, and only then starts watching its
 * directory for that file name. Each change, create or rename event restarts a one-shot timer.
 * When the timer fires, Reload re-reads the file under the shared lock. On success it swaps Config
 * and runs every registered property watcher with the old and new configs; on failure it keeps the
 * old Config and raises OnConfigError. OnPropertyChanged adds such a watcher, and Dispose stops
 * the watcher and timer under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Threading;
using ConfigManager.Entites;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConfigManager
{
    /// <summary>
    /// Reads a JSON config file into Config, follows the file's changes
    /// and pushes each changed property to its subscribers
    /// </summary>
    public class Configurator<T> : IDisposable where T : class
    {
        /// <summary>
        /// Debounce delay: every file event pushes the reload this far into the future, so events
        /// at 0, 100 and 250 ms lead to one reload at about 550 ms.
        /// </summary>
        private const int ReloadDelayMs = 300;
        private readonly string _path;
        private readonly object _lock = new object();
        private readonly List<Action<T, T>> _propertyWatchers = new List<Action<T, T>>();
        private FileSystemWatcher _watcher;
        private Timer _reloadTimer;

        public event EventHandler<LogRecordEntity> OnDebugLog;
        public event EventHandler<LogRecordEntity> OnConfigError;

        public T Config { get; private set; }

        public Configurator(string path)
        {
            // A full path makes sure GetDirectoryName below returns a real directory even when a
            // bare file name is given.
            _path = Path.GetFullPath(path);
            // A missing, malformed or empty file throws out of the constructor before any watcher
            // or timer is created.
            Config = Read();

            // With only a callback the timer has no due time, so it does not fire until
            // OnFileChanged schedules it.
            _reloadTimer = new Timer(_ => Reload());
            // Created and Renamed are handled as well as Changed, so an editor that replaces the
            // file instead of writing it in place still triggers a reload.
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(_path), Path.GetFileName(_path));
            _watcher.Changed += OnFileChanged;
            _watcher.Created += OnFileChanged;
            _watcher.Renamed += OnFileChanged;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Values of the given property, pushed each time a reload changes it
        /// </summary>
        public IObservable<TProp> OnPropertyChanged<TProp>(Expression<Func<T, TProp>> property)
        {
            // Each call gets its own subject. It pushes only values from later reloads, never the
            // current one.
            var subject = new Subject<TProp>();
            var getValue = property.Compile();
            // The expression body text, for example "x.LogLevel", is used only to name the
            // property in the debug log.
            var name = property.Body.ToString();

            lock (_lock)
            {
                _propertyWatchers.Add((oldConfig, newConfig) =>
                {
                    var newValue = getValue(newConfig);
                    // Both values are turned into JSON token trees and compared deeply. A new list
                    // with the same strings therefore counts as unchanged, while a plain reference
                    // comparison would report a change on every reload.
                    if (!JToken.DeepEquals(ToToken(getValue(oldConfig)), ToToken(newValue)))
                    {
                        WriteDebugLog($"'{name}' changed");
                        subject.OnNext(newValue);
                    }
                });
            }

            return subject;
        }

        public void Dispose()
        {
            // Taking the same lock as Reload means a reload is never half done while the watcher
            // and timer are torn down.
            lock (_lock)
            {
                _watcher?.Dispose();
                _watcher = null;
                _reloadTimer?.Dispose();
                _reloadTimer = null;
                _propertyWatchers.Clear();
            }
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            // A file is often written in several steps: read it once they are over
            lock (_lock)
            {
                // The timer is re-armed as a one-shot; period Infinite means it fires once per
                // quiet spell.
                _reloadTimer?.Change(ReloadDelayMs, Timeout.Infinite);
            }
        }

        private void Reload()
        {
            lock (_lock)
            {
                // A timer callback already queued can still run after Dispose; the nulled watcher
                // tells it to do nothing.
                if (_watcher == null)
                {
                    return;
                }

                WriteDebugLog($"Config file '{_path}' changed, reloading");
                T newConfig;
                try
                {
                    newConfig = Read();
                }
                catch (Exception e)
                {
                    OnConfigError?.Invoke(this, new LogRecordEntity($"Cannot read config file '{_path}', keeping the last good config", nameof(Configurator<T>), e));
                    return;
                }

                // Config is swapped before the watchers run, so a subscriber that reads Config
                // inside its callback sees the new values.
                var oldConfig = Config;
                Config = newConfig;

                // The array copy lets a subscriber call OnPropertyChanged from inside its
                // callback. The lock is re-entrant on the same thread, and adding to the list
                // during a direct loop over it would throw.
                foreach (var propertyWatcher in _propertyWatchers.ToArray())
                {
                    propertyWatcher(oldConfig, newConfig);
                }
            }
        }

        private T Read()
        {
            // DeserializeObject returns null for empty text or a bare "null", which is turned into
            // an exception here. Malformed JSON throws from the deserializer itself.
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(_path))
                   ?? throw new InvalidDataException($"Config file '{_path}' is empty");
        }

        private void WriteDebugLog(string message)
        {
            OnDebugLog?.Invoke(this, new LogRecordEntity(message, nameof(Configurator<T>)));
        }

        private static JToken ToToken(object value)
        {
            // JToken.FromObject cannot take null, so null is mapped to a JSON null token and two
            // nulls compare equal.
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
