/*
 * Wraps another logger so every entry starts with "[tag] " and is forwarded with the same
 * arguments and log level. For example, the tag "Cluster1" turns the text "Deleting {0}" into
 * "[Cluster1] Deleting {0}". This makes entries from separate connections or components
 * distinguishable in one shared log.
 */
using System;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace Cyleno.Backup.PublicStoragePlugin.PelsaRo
{
    public class TaggedPluginLogger : IStoragePluginLogger
    {
        private readonly IStoragePluginLogger _parentLogger;
        private readonly string _tag;

        public TaggedPluginLogger(IStoragePluginLogger parentLogger, string tag)
        {
            // A blank tag is rejected because it would add only an empty bracket prefix.
            if (string.IsNullOrWhiteSpace(tag)) throw new ArgumentNullException(nameof(tag));
            _parentLogger = parentLogger ?? throw new ArgumentNullException(nameof(parentLogger));
            _tag = tag;
        }

        public void Error(string text, params object[] args) => _parentLogger.Error($"[{_tag}] {text}", args);
        /// <summary>
        /// The exception object is passed through unchanged; only the text is tagged.
        /// </summary>
        public void Exception(Exception ex, string text, params object[] args) => _parentLogger.Exception(ex, $"[{_tag}] {text}", args);
        public void Message(string text, params object[] args) => _parentLogger.Message($"[{_tag}] {text}", args);
        public void Message(EStoragePluginLogLevels logLevels, string text, params object[] args) => _parentLogger.Message(logLevels, $"[{_tag}] {text}", args);
        public void Warning(string text, params object[] args) => _parentLogger.Warning($"[{_tag}] {text}", args);
    }
}
