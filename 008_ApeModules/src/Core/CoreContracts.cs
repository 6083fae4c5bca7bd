using System;
using System.Collections.Generic;
using System.IO;
using Talvotra.Ape;

namespace Core
{
	/// <summary>
	/// A module: its directive table and the per-context configuration it builds and fills.
	/// </summary>
	internal interface IRuleSet
	{
		ApeOption[] Directives { get; }
		string ModuleName { get; }
		string SourceFile { get; }
		/// <summary>The request events the module works in.</summary>
		CachePolicyFlags Kind { get; }
		IPolicy Build(IUrlContext context);
		bool HandleDirective(IUrlContext context, IPolicy policy, string directive, List<string> arguments, ELimit limit);
	}

	/// <summary>
	/// A module's configuration in one context; ToString gives the module id.
	/// </summary>
	internal interface IPolicy
	{
		/// <summary>Takes over the settings of the given (parent) configuration.</summary>
		void Attach(IPolicy parent);
		Verdict Evaluate(IRequestContext context);
		string Describe(bool html);
	}

	/// <summary>
	/// A configuration context (.htaccess file or section) holding each module's configuration.
	/// </summary>
	internal interface IUrlContext
	{
		IPolicy Find(string key);
		IPolicy GetNode(string key);
		string Resolve(string path);
		void Register(string directive);
	}

	internal interface ILogger
	{
		string Source { get; }
		void Log(ELogLevel level, object source, string format, params object[] args);
	}

	/// <summary>
	/// Makes the named output filter for a request.
	/// </summary>
	internal interface IResolver
	{
		ModuleStream Resolve(IRequestContext context, string name);
	}

	/// <summary>
	/// The request's output and input filter names.
	/// </summary>
	internal interface IBodyBuffer
	{
		bool Exists(string name);
		void Flush();
		bool Contains(string name);
		void Clear();
	}

	/// <summary>
	/// The request's environment variables.
	/// </summary>
	internal interface IVariableStore
	{
		bool TrySet(string name, object value);
		bool TryGet(string name, out string value);
		bool Has(string name);
		bool Remove(string name);
	}

	internal interface IItemBag
	{
		void SetItem(string itemName, object itemValue);
		Dictionary<string, object> GetItems();
	}

	/// <summary>
	/// The request's output settings (CachePolicyHandler); no member of it is called yet.
	/// </summary>
	internal interface IOutputWriter
	{
	}

	internal interface IFilter
	{
		bool Failed { get; }
	}

	/// <summary>
	/// A response filter stream that a module puts in the filter chain.
	/// </summary>
	internal abstract class ModuleStream : Stream
	{
		public abstract void SetInnerStream(Stream stream);
		public abstract string ModuleName { get; }
		/// <summary>Rank of the filter in the chain.</summary>
		public abstract int ModuleVersion { get; }
	}

	internal class ItemCache
	{
	}
}

namespace Ape.Web
{
	internal delegate void NotifyHandler(object sender, FileChangedArgs args);
}

namespace Core
{
	/// <summary>
	/// One request as the modules see it.
	/// </summary>
	internal interface IRequestContext
	{
		void Log(ELogLevel level, object source, string format, params object[] args);
		void SetHandlerType(EHandlerType type);
		bool IsValid();
		bool HasBody();
		bool IsDebug();
		void InitRequestedFile();
		System.Web.HttpRequest Request { get; }
		System.Web.HttpResponse Response { get; }
		string GetHeader(string path);
		void SetStatus(int status);
		void EndWithError(int status, string message);
		bool HasError();
		bool __nd9b459ca68dcfe4f6cdab3d9();
		string GetServerVariable(string name);
		void Commit();
		System.Data.Common.DbConnection AccessDatabaseConnection();
		bool IsSubrequestRequired { get; set; }
	}
}
