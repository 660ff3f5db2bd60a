// Stand-in for the backup server (a host program, not rebuilt here): it loads the plug-in
// assembly, creates its IStoragePlugin class, connects to a cluster and runs one IStorageClient
// member named on the command line, then prints what comes back.
//   mono CylenoHost.exe PLUGIN.dll HOST PORT USER PASSWORD [MEMBER [ARG...]]
// An IISCSIHost argument is given as two words, name and IQN; an IStorageLUN as its ID.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Cyleno.Backup.PublicStoragePlugin.Interaction;

namespace CylenoHost
{
    public class Credentials : IStorageCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class IscsiHost : IISCSIHost
    {
        public string Name { get; set; }
        public string IQN { get; set; }
    }

    /// <summary>Prints each line with its level; formats only when arguments are given.</summary>
    public class ConsoleLogger : IStoragePluginLogger
    {
        private static void Write(string level, string text, object[] args) =>
            Console.Error.WriteLine($"[{level}] {(args != null && args.Length > 0 ? string.Format(text, args) : text)}");

        public void Error(string text, params object[] args) => Write("Error", text, args);
        public void Exception(Exception ex, string text, params object[] args) => Write("Exception", text + " (" + ex.GetType().Name + ")", args);
        public void Message(string text, params object[] args) => Write("Message", text, args);
        public void Message(EStoragePluginLogLevels logLevels, string text, params object[] args) => Write(logLevels.ToString(), text, args);
        public void Warning(string text, params object[] args) => Write("Warning", text, args);
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: CylenoHost.exe PLUGIN.dll HOST PORT USER PASSWORD [MEMBER [ARG...]]");
                return 2;
            }
            try
            {
                var plugin = CreatePlugin(args[0]);
                if (args.Length == 5)
                {
                    Print("Info", plugin.Info);
                    Print("Images", plugin.Info.Images);
                    return 0;
                }
                using (var client = plugin.Connect(args[1], int.Parse(args[2]), new Credentials { Username = args[3], Password = args[4] }, new ConsoleLogger()))
                {
                    Print(args[5], Run(client, args[5], args.Skip(6).ToList()));
                }
                return 0;
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException ? ex.InnerException : ex;
                Console.Error.WriteLine($"{error.GetType().Name}: {error.Message}");
                return 1;
            }
        }

        public static IStoragePlugin CreatePlugin(string path)
        {
            var type = Assembly.LoadFrom(path).GetTypes().Single(t => typeof(IStoragePlugin).IsAssignableFrom(t) && !t.IsAbstract);
            return (IStoragePlugin)Activator.CreateInstance(type, true);
        }

        /// <summary>Calls the iSCSI form of the member with the arguments given.</summary>
        public static object Run(IStorageClient client, string member, List<string> words)
        {
            foreach (var method in typeof(IStorageClient).GetMethods().Where(m => m.Name == member))
            {
                var parameters = method.GetParameters();
                if (parameters.Any(p => p.ParameterType != typeof(string) && p.ParameterType != typeof(IISCSIHost) && p.ParameterType != typeof(IStorageLUN))
                    || parameters.Sum(p => p.ParameterType == typeof(IISCSIHost) ? 2 : 1) != words.Count)
                {
                    continue;
                }
                var queue = new Queue<string>(words);
                var values = parameters.Select(p =>
                    p.ParameterType == typeof(IISCSIHost) ? new IscsiHost { Name = queue.Dequeue(), IQN = queue.Dequeue() }
                    : p.ParameterType == typeof(IStorageLUN) ? client.GetLUN(queue.Dequeue())
                    : (object)queue.Dequeue()).ToArray();
                return method.Invoke(client, values) ?? "done";
            }
            throw new ArgumentException($"No storage call {member} takes {words.Count} argument(s)");
        }

        private static void Print(string label, object value, string indent = "")
        {
            switch (value)
            {
                case null:
                    Console.WriteLine($"{indent}{label}: (null)");
                    break;
                case Image image:
                    Console.WriteLine($"{indent}{label}: {image.Width}x{image.Height}");
                    break;
                case string _:
                case Guid _:
                case Version _:
                case ValueType _:
                    Console.WriteLine($"{indent}{label}: {value}");
                    break;
                case IEnumerable items:
                    var index = 0;
                    foreach (var item in items)
                    {
                        Print($"{label}[{index++}]", item, indent);
                    }
                    break;
                default:
                    Console.WriteLine($"{indent}{label}:");
                    foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        Print(property.Name, property.GetValue(value), indent + "  ");
                    }
                    break;
            }
        }
    }
}
