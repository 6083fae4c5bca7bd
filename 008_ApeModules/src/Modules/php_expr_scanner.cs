/*
 * Holds small request helpers. Singleton path resolvers change a value's case or URL-encode or
 * decode it. ValueAccessor overloads pick the plain or the secure path, and the database providers
 * name a DbConnection type for ProviderBase to create.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using System.Reflection.Emit;

	/// <summary>
	/// The private constructor leaves Instance as the only object.
	/// </summary>
	internal class UpperCaseFilter : ApeModules.IPathResolver {

		private UpperCaseFilter() { }
		public string RewritePath(Core.IRequestContext context, string value) {
			// Uses the invariant culture, so the result does not depend on the server's locale.
			return value.ToUpperInvariant();
		}
		public static ApeModules.IPathResolver Instance { get { return instance; } }
		private static readonly UpperCaseFilter instance = new UpperCaseFilter();
	}

	internal class LowerCaseFilter : ApeModules.IPathResolver {

		private LowerCaseFilter() { }
		public string RewritePath(Core.IRequestContext context, string value) {
			return value.ToLowerInvariant();
		}
		public static ApeModules.IPathResolver Instance { get { return instance; } }
		private static readonly LowerCaseFilter instance = new LowerCaseFilter();
	}

	internal class UrlEncodeFilter : ApeModules.IPathResolver {
		public string RewritePath(Core.IRequestContext context, string value) {
			// Needs a current HTTP request, since HttpContext.Current is null outside one; spaces
			// become '+'.
			return System.Web.HttpContext.Current.Server.UrlEncode(value);
		}
		public static ApeModules.IPathResolver Instance { get { return instance; } }
		public UrlEncodeFilter() { }
		private static readonly UrlEncodeFilter instance = new UrlEncodeFilter();
	}

	internal class UrlDecodeFilter : ApeModules.IPathResolver {
		public string RewritePath(Core.IRequestContext context, string value) {
			return System.Web.HttpContext.Current.Server.UrlDecode(value);
		}
		public static ApeModules.IPathResolver Instance { get { return instance; } }
		public UrlDecodeFilter() { }
		private static readonly UrlDecodeFilter instance = new UrlDecodeFilter();
	}

	internal partial class HtmlDecodeFilter : ApeModules.IPathResolver {
		public static ApeModules.IPathResolver Instance { get { return instance; } }
		public HtmlDecodeFilter() { }
		private static readonly HtmlDecodeFilter instance = new HtmlDecodeFilter();
	}

	internal static partial class ValueAccessor {
		/// <summary>
		/// The short forms pass false for the secure flag and the Secure forms pass true, all
		/// reaching the four-argument SetValue or the three-argument GetValue.
		/// </summary>
		public static void SetValue(Core.IUrlContext context, string name, string value) {
			SetValue(context, name, value, false);
		}
		public static string GetValue(Core.IRequestContext context, string name) {
			return GetValue(context, name, false);
		}
		public static void SetSecureValue(Core.IUrlContext context, string name, string value) {
			SetValue(context, name, value, true);
		}
		public static string GetSecureValue(Core.IRequestContext context, string name) {
			return GetValue(context, name, true);
		}
	}

	internal abstract partial class ProviderBase {
		readonly Type connectionType;
		readonly string connectionTemplate;

		protected ProviderBase(Type type) {
			connectionType = type;
		}
		/// <summary>
		/// The class name up to "Provider": SqlProvider gives Sql and MySqlProvider gives MySql. A
		/// name without Provider makes IndexOf return -1, and Remove then throws.
		/// </summary>
		public string ProviderKey { get { return GetType().Name.Remove(GetType().Name.IndexOf("Provider")); } }
		/// <summary>
		/// The type needs a public parameterless constructor; the connection comes back unopened.
		/// </summary>
		public System.Data.Common.DbConnection CreateConnection() { return (System.Data.Common.DbConnection)Activator.CreateInstance(connectionType); }
		public string ConnectionTemplate { get { return connectionTemplate; } }
	}

	internal sealed class SqlProvider : ProviderBase {
		public SqlProvider() : base(typeof(System.Data.SqlClient.SqlConnection)) { }
	}

	internal sealed class OracleProvider : ProviderBase {
		public OracleProvider() : base(typeof(System.Data.OracleClient.OracleConnection)) { }
	}

	internal sealed class OdbcProvider : ProviderBase {
		public OdbcProvider() : base(typeof(System.Data.Odbc.OdbcConnection)) { }
	}

	internal sealed class OleDbProvider : ProviderBase {
		public OleDbProvider() : base(typeof(System.Data.OleDb.OleDbConnection)) { }
	}

	internal sealed class MySqlProvider : ProviderBase {
		/// <summary>
		/// Passes an assembly name, MySql.Data when none is given, and the connection type name to
		/// the base instead of a Type.
		/// </summary>
		public MySqlProvider(string assemblyName) : base(string.IsNullOrEmpty(assemblyName) ? "MySql.Data" : assemblyName, "MySql.Data.MySqlClient.MySqlConnection") { }
	}

	internal sealed class CustomProvider : ProviderBase {
		/// <summary>
		/// The type is given by name and passed to the base as it is.
		/// </summary>
		public CustomProvider(string typeName) : base(typeName) { }
	}
}
