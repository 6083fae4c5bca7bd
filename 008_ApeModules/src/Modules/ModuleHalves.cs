using System;
using Core;

// The other halves of Modules/ classes: members the code calls that the classes' own files lack.
namespace Modules
{
	/// <summary>
	/// The gzip module's accept policy (GzipAcceptPolicy); no member of it is called yet.
	/// </summary>
	internal interface IContentPolicy
	{
	}

	internal partial class HtmlDecodeFilter
	{
		// Placeholder: its body is missing (it throws).
		public string RewritePath(IRequestContext context, string value) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// A request matcher of the hotlink rules (obfuscated names as the code calls them).
	/// </summary>
	internal interface IMatcher
	{
		bool __n6165dd9a1c6d7d9033a056ca(IRequestContext context);
	}

	internal static partial class ValueAccessor
	{
		// Placeholders: their bodies are missing (they throw).
		public static void SetValue(IUrlContext context, string name, string value, bool secure) { throw new NotImplementedException(); }
		public static string GetValue(IRequestContext context, string name, bool secure) { throw new NotImplementedException(); }
	}

	internal abstract partial class ProviderBase
	{
		/// <summary>
		/// A connection type loaded by name from the named assembly.
		/// </summary>
		protected ProviderBase(string assemblyName, string typeName)
			: this(System.Reflection.Assembly.Load(assemblyName).GetType(typeName, true))
		{
		}

		/// <summary>
		/// A connection type given by its assembly-qualified name.
		/// </summary>
		protected ProviderBase(string typeName)
			: this(Type.GetType(typeName, true))
		{
		}
	}

	internal sealed partial class SendAsIsModule
	{
		/// <summary>
		/// Sends the requested file (the path before SetHandlerType added the handler extension)
		/// through ParseResponse.
		/// </summary>
		public override void Execute()
		{
			try
			{
				string path = aApache.Request.PhysicalPath;
				if (path.EndsWith(Http.ServerInfo.HandlerExtension)) path = path.Substring(0, path.Length - Http.ServerInfo.HandlerExtension.Length);
				using (System.IO.StreamReader reader = new System.IO.StreamReader(path)) ParseResponse(reader);
			}
			finally
			{
				SignalRequestComplete();
			}
		}
	}

	/// <summary>
	/// Where the antibot module writes its log lines (a log file by name).
	/// </summary>
	internal interface ILogSink
	{
		void WriteEntryWithSeparator(string fileName, bool separator, string source, string format, params object[] args);
	}

}
