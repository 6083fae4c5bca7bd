/*
 * Runs privileged .NET calls under code access security so that partially trusted callers can use
 * them. Each public static method forwards its arguments to a matching AssertedCalls method. That
 * method asserts one permission and then makes a single call. An Assert stops the permission stack
 * walk at the asserting frame, so the callers need no permission themselves. The assertion ends
 * when that method returns, which keeps each grant limited to one operation. The permission
 * depends on the call: file I/O, environment, registry, ASP.NET hosting or security. For database
 * calls it is ODBC or socket permission, chosen by connection type.
 */
using System;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Web;
using Microsoft.Win32;

namespace Talvotra.Ape.Core
{
    public class PermissionRequiredCalls
    {
        public static void Serialize(IFormatter formatter, Stream stream, object value)
        {
            AssertedCalls.SerializeAsserted(formatter, stream, value);
        }

        public static object Deserialize(IFormatter formatter, Stream stream)
        {
            return AssertedCalls.DeserializeAsserted(formatter, stream);
        }

        public static string GetServerVariable(HttpRequest request, string name)
        {
            return AssertedCalls.GetServerVariableAsserted(request, name);
        }

        public static string GetExecutingAssemblyVersion()
        {
            return AssertedCalls.GetExecutingAssemblyVersionAsserted();
        }

        public static void OpenConnection(DbConnection connection)
        {
            AssertedCalls.OpenConnectionAsserted(connection);
        }

        public static DbDataReader CommandExecuteReader(DbCommand command)
        {
            return AssertedCalls.CommandExecuteReaderAsserted(command);
        }

        public static string ReadRegistry(string keyName, string valueName, string defaultValue)
        {
            return AssertedCalls.ReadRegistryAsserted(keyName, valueName, defaultValue);
        }

        public static string GetFullPath(string path)
        {
            return AssertedCalls.GetFullPathAsserted(path);
        }

        public static string ExpandEnvironmentVariables(string name)
        {
            return AssertedCalls.ExpandEnvironmentVariablesAsserted(name);
        }

        public static FileStream OpenFileStream(string fullFileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return AssertedCalls.OpenFileStreamAsserted(fullFileName, fileMode, fileAccess, fileShare);
        }

        public static bool FileExists(string fullFileName)
        {
            return AssertedCalls.FileExistsAsserted(fullFileName);
        }

        public static string GetEnvironmentVariable(string name)
        {
            return AssertedCalls.GetEnvironmentVariableAsserted(name);
        }

        public static string GetServerVariable(NameValueCollection envs, string name)
        {
            return AssertedCalls.GetServerVariableAsserted(envs, name);
        }

        public static void SetServerVariable(NameValueCollection envs, string name, string value)
        {
            AssertedCalls.SetServerVariableAsserted(envs, name, value);
        }

        public static void RemoveEnvironmentVariable(NameValueCollection envs, string name)
        {
            AssertedCalls.RemoveEnvironmentVariableAsserted(envs, name);
        }

        public static void SetHeader(NameValueCollection headers, string name, string value)
        {
            AssertedCalls.SetHeaderAsserted(headers, name, value);
        }

        public static void AddHeader(NameValueCollection headers, string name, string value)
        {
            AssertedCalls.AddHeaderAsserted(headers, name, value);
        }

        public static void RemoveHeader(NameValueCollection headers, string name)
        {
            AssertedCalls.RemoveHeaderAsserted(headers, name);
        }

        /// <summary>
        /// Turns event raising on for the watcher, which starts it reporting changes; the
        /// permission assert happens in EnableRaisingEventsAsserted.
        /// </summary>
        public static void StartFileSystemWatcherStartingEvents(FileSystemWatcher watcher)
        {
            AssertedCalls.EnableRaisingEventsAsserted(watcher);
        }

        public static string MapPath(HttpServerUtility server, string path)
        {
            return AssertedCalls.MapPathAsserted(server, path);
        }

        public static void SetEnvironmentVariable(ProcessStartInfo pi, string key, string value)
        {
            AssertedCalls.SetEnvironmentVariableAsserted(pi, key, value);
        }

        public static void StartProcess(Process process)
        {
            AssertedCalls.StartProcessAsserted(process);
        }

        public static int GetProcessId()
        {
            return AssertedCalls.GetProcessIdAsserted();
        }

        /// <summary>
        /// Each method asserts before its call, so the grant covers only that call and ends when
        /// the method returns.
        /// </summary>
        internal class AssertedCalls
        {
            internal static void SerializeAsserted(IFormatter formatter, Stream stream, object value)
            {
                // Serialization asserts all security flags, while deserialization below asserts
                // only SerializationFormatter.
                new SecurityPermission(SecurityPermissionFlag.AllFlags).Assert();
                formatter.Serialize(stream, value);
            }

            internal static object DeserializeAsserted(IFormatter formatter, Stream stream)
            {
                new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).Assert();
                return formatter.Deserialize(stream);
            }

            internal static string GetServerVariableAsserted(HttpRequest request, string name)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                // The variable is read from HttpContext.Current.Request, so this works only while
                // a current HTTP context exists; with none, the property access throws
                // NullReferenceException.
                return HttpContext.Current.Request.ServerVariables[name];
            }

            internal static string GetExecutingAssemblyVersionAsserted()
            {
                new FileIOPermission(PermissionState.Unrestricted).Assert();
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

            internal static void OpenConnectionAsserted(DbConnection connection)
            {
                // The permission follows the runtime connection type: an OdbcConnection gets
                // OdbcPermission, and any other provider gets SocketPermission for its network
                // access.
                if (connection is OdbcConnection)
                {
                    new OdbcPermission(PermissionState.Unrestricted).Assert();
                }
                else
                {
                    new SocketPermission(PermissionState.Unrestricted).Assert();
                }
                connection.Open();
            }

            internal static DbDataReader CommandExecuteReaderAsserted(DbCommand command)
            {
                // The same choice is made from the command's connection; a command with no
                // connection falls into the socket branch.
                if (command.Connection is OdbcConnection)
                {
                    new OdbcPermission(PermissionState.Unrestricted).Assert();
                }
                else
                {
                    new SocketPermission(PermissionState.Unrestricted).Assert();
                }
                return command.ExecuteReader();
            }

            internal static string ReadRegistryAsserted(string keyName, string valueName, string defaultValue)
            {
                // Registry.GetValue expects keyName to begin with a registry root name and throws
                // ArgumentException otherwise.
                new RegistryPermission(PermissionState.Unrestricted).Assert();
                // Registry.GetValue returns null when the key does not exist, and defaultValue when
                // the value is missing under an existing key; both give defaultValue.
                return Registry.GetValue(keyName, valueName, defaultValue)?.ToString() ?? defaultValue;
            }

            internal static string GetFullPathAsserted(string path)
            {
                new FileIOPermission(PermissionState.Unrestricted).Assert();
                // A relative path is resolved against the process's current directory; with
                // current directory C:\srv, "logs\a.txt" becomes "C:\srv\logs\a.txt".
                return Path.GetFullPath(path);
            }

            internal static string ExpandEnvironmentVariablesAsserted(string name)
            {
                new EnvironmentPermission(PermissionState.Unrestricted).Assert();
                // Each %NAME% is replaced with that variable's value, and names that are not
                // defined are left as written; "%TEMP%\x" becomes the temp folder path followed by
                // "\x".
                return Environment.ExpandEnvironmentVariables(name);
            }

            internal static FileStream OpenFileStreamAsserted(string fullFileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
            {
                new FileIOPermission(PermissionState.Unrestricted).Assert();
                return new FileStream(fullFileName, fileMode, fileAccess, fileShare);
            }

            internal static bool FileExistsAsserted(string fullFileName)
            {
                new FileIOPermission(PermissionState.Unrestricted).Assert();
                // File.Exists returns false, rather than throwing, for null, empty, invalid or
                // missing paths.
                return File.Exists(fullFileName);
            }

            internal static string GetEnvironmentVariableAsserted(string name)
            {
                new EnvironmentPermission(PermissionState.Unrestricted).Assert();
                // Returns null when the variable is not defined in the process environment.
                return Environment.GetEnvironmentVariable(name);
            }

            internal static string GetServerVariableAsserted(NameValueCollection envs, string name)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                return envs[name];
            }

            internal static void SetServerVariableAsserted(NameValueCollection envs, string name, string value)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                // The write is skipped when the stored value already equals the new one. For
                // example, setting "A" to "1" when envs["A"] is "1" calls nothing.
                string current = envs[name];
                if (current != value)
                {
                    try
                    {
                        envs.Set(name, value);
                    }
                    catch (Exception)
                    {
                        // If Set throws but the collection now holds the requested value, the
                        // error is ignored. Otherwise the bare throw rethrows the original
                        // exception with its stack trace. Example: envs["A"] is "1", setting "2"
                        // throws, envs["A"] is still "1", so the exception is rethrown.
                        if (envs[name] != value)
                        {
                            throw;
                        }
                    }
                }
            }

            internal static void RemoveEnvironmentVariableAsserted(NameValueCollection envs, string name)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                envs.Remove(name);
            }

            internal static void SetHeaderAsserted(NameValueCollection headers, string name, string value)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                // The indexer replaces every existing value under name with this single value.
                headers[name] = value;
            }

            internal static void AddHeaderAsserted(NameValueCollection headers, string name, string value)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                // Add appends rather than replaces; reading the name back then returns all values
                // joined by commas, e.g. "a,b".
                headers.Add(name, value);
            }

            internal static void RemoveHeaderAsserted(NameValueCollection headers, string name)
            {
                new AspNetHostingPermission(PermissionState.Unrestricted).Assert();
                headers.Remove(name);
            }

            internal static void EnableRaisingEventsAsserted(FileSystemWatcher watcher)
            {
                new SecurityPermission(PermissionState.Unrestricted).Assert();
                // Setting EnableRaisingEvents to true starts the watcher reporting changes.
                watcher.EnableRaisingEvents = true;
            }

            internal static string MapPathAsserted(HttpServerUtility server, string path)
            {
                new FileIOPermission(PermissionState.Unrestricted).Assert();
                // Converts a virtual path into the physical file path on the server.
                return server.MapPath(path);
            }

            internal static void SetEnvironmentVariableAsserted(ProcessStartInfo pi, string key, string value)
            {
                new EnvironmentPermission(PermissionState.Unrestricted).Assert();
                // Changes only the environment the child process will start with, not the
                // environment of the current process.
                pi.EnvironmentVariables[key] = value;
            }

            internal static void StartProcessAsserted(Process process)
            {
                new SecurityPermission(SecurityPermissionFlag.AllFlags).Assert();
                // Start uses the settings already on process.StartInfo, including variables set
                // through SetEnvironmentVariable, so those must be set before this call.
                process.Start();
            }

            internal static int GetProcessIdAsserted()
            {
                new SecurityPermission(SecurityPermissionFlag.AllFlags).Assert();
                // Returns the operating system id of the process running this code.
                return Process.GetCurrentProcess().Id;
            }
        }
    }
}
