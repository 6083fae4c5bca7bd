/*
 * Declares the two DBD authentication directives and turns their SQL text into per-scope handlers
 * that look up a user's password. DbdAuthModule lists the directives, builds an empty
 * DbdAuthHandler for a configuration scope, and passes each directive's single argument to the
 * handler's setters, which rewrite the %s placeholders into @USERNAME and @REALM. Attach takes
 * both queries from another handler. TryMatch opens a database connection and runs the password
 * query when no realm is given, or the realm query otherwise. It returns the first column of the
 * first row as the password.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Talvotra.Ape;
using Core;
using Http;

namespace ApeModules
{
    /// <summary>
    /// mod_authn_dbd module knows following configuration directives:
    /// AuthDBDUserPWQuery - Database query that takes a username and returns a single string containing the corresponding password.
    /// AuthDBDUserRealmQuery - Database query that takes a username and realm, and returns a single string containing the corresponding password hash.
    /// </summary>
    internal class DbdAuthModule : IRuleSet
    {
        public static readonly string ModuleId = "authn_dbd_module";
        public static readonly string ShortName = "dbd";
        public static readonly string SourceFile = "modules/mod_authn_dbd.c";

        /// <summary>
        /// Every instance returns the same static array.
        /// </summary>
        public ApeOption[] Directives
        {
            get { return Directives_; }
        }

        private static readonly ApeOption[] Directives_ = new ApeOption[]
        { new ApeOption("AuthDBDUserPWQuery", ContentCategory.TakeOneArgument, FileAccessFlags.DirectoryAny, EAllowOverride.AuthConfig, "Contains SQL query to look up the password for the user"),
         new ApeOption("AuthDBDUserRealmQuery", ContentCategory.TakeOneArgument, FileAccessFlags.DirectoryAny, EAllowOverride.AuthConfig, "Contains SQL query to look up the password hash for the user and realm") };

        string IRuleSet.SourceFile
        {
            get { return SourceFile; }
        }

        public string ModuleName
        {
            get { return ModuleId; }
        }

        /// <summary>
        /// No pipeline bits are set, so the server-info page lists this module under no request
        /// event.
        /// </summary>
        public CachePolicyFlags Kind
        {
            get { return default(CachePolicyFlags); }
        }
        
        /// <summary>
        /// Each scope gets a fresh handler with both queries unset; values from other scopes arrive
        /// later through Attach.
        /// </summary>
        public IPolicy Build(IUrlContext context)
        {
            return new DbdAuthHandler();
        }
        

        /// <summary>
        /// Only the lower-case directive names match, so the caller must pass the name lowered; any
        /// other name returns false. The cast throws if the policy is not a DbdAuthHandler, and
        /// args[0] is the one argument that TakeOneArgument allows.
        /// </summary>
        public bool HandleDirective(IUrlContext ctx, IPolicy module, string directives, List<string> args, ELimit limits)
        {
            DbdAuthHandler info = (DbdAuthHandler)module;
            switch (directives)
            {
                case "authdbduserpwquery":
                    info.UserPasswordQuery = args[0];
                    return true;
                case "authdbduserrealmquery":
                    info.UserRealmQuery = args[0];
                    return true;
                default:
                    return false;
            }
        }
    }

    internal class DbdAuthHandler : IPolicy, IMatcher
    {
        public string UserPasswordQuery
        {
            // Write-only: the stored text is the rewritten query, so "... WHERE name = %s" is kept
            // as "... WHERE name =  @USERNAME", with two spaces because the replacement itself
            // starts with a space.
            set { _pwQuery.Value = FixupQueryArgs(value); }
        }
        public string UserRealmQuery
        {
            set { _pwRealmQuery.Value = FixupQueryArgs(value); }
        }

        public override string ToString()
        {
            return DbdAuthModule.ModuleId;
        }

        /// <summary>
        /// Overwrites this handler's boxes through StringBox.CopyFrom with those of the handler
        /// passed in; the cast throws for any other policy type.
        /// </summary>
        public void Attach(IPolicy fromModule)
        {
            DbdAuthHandler src = (DbdAuthHandler)fromModule;
            _pwQuery.CopyFrom(src._pwQuery);
            _pwRealmQuery.CopyFrom(src._pwRealmQuery);
        }

        /// <summary>
        /// Request evaluation is not offered by this handler; any call throws, and credentials are
        /// checked through TryMatch instead.
        /// </summary>
        public Verdict Evaluate(IRequestContext ctx)
        {
            throw new NotSupportedException(DbdAuthModule.ModuleId + ": Unexcepted ProcessRequest call");
        }
        
        /// <summary>
        /// addHtml is ignored. When neither query is set the result is empty, which the server-info
        /// page replaces with "# This module doesn't have directives".
        /// </summary>
        public string Describe(bool addHtml)
        {
            StringBuilder sb = new StringBuilder();

            if (!String.IsNullOrEmpty(_pwQuery))
                sb.AppendFormat("AuthDBDUserPWQuery \"{0}\"", _pwQuery).AppendLine();
            if (!String.IsNullOrEmpty(_pwRealmQuery))
                sb.AppendFormat("AuthDBDUserRealmQuery \"{0}\"", _pwRealmQuery).AppendLine();

            return sb.ToString();
        }

        
        /// <summary>
        /// password is set to empty first so the out value is defined on every return, including
        /// Error and DoesntExist.
        /// </summary>
        public ResultCode TryMatch(IRequestContext ctx, string username, string realm, out string password)
        {
            password = String.Empty;
            try
            {
                // The connection is disposed on every path out of this block, including the early
                // Error return.
                using (var conn = ctx.AccessDatabaseConnection())
                {
                    var cmd = conn.CreateCommand();
                    try
                    {
                        // Basic asks without a realm: the password query.
                        cmd.CommandText = string.IsNullOrEmpty(realm) ? _pwQuery.Value : _pwRealmQuery.Value;
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Both parameters are bound whichever query was chosen, so @REALM is added
                        // even for the password query.
                        var par = cmd.CreateParameter();
                        par.DbType = System.Data.DbType.String;
                        par.ParameterName = "@USERNAME";
                        par.Value = username;
                        par.Direction = System.Data.ParameterDirection.Input;
                        var par2 = cmd.CreateParameter();
                        par2.DbType = System.Data.DbType.String;
                        par2.ParameterName = "@REALM";
                        par2.Value = realm;
                        par2.Direction = System.Data.ParameterDirection.Input;
                        cmd.Parameters.Add(par);
                        cmd.Parameters.Add(par2);
                    }
                    catch (Exception ex)
                    {
                        ctx.Log(ELogLevel.Error, this,
                            "Bad AuthDBDUserRealmQuery query: {0}", new object[] { ex.Message });
                        return ResultCode.Error;
                    }
                    // Errors from executing the query are not caught by the inner handler; a
                    // DbException reaches the outer catch and becomes Error.
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only the first row is read, and its first column is taken as the
                        // password; extra rows are ignored.
                        if (reader.Read())
                        {
                            password = reader.GetString(0);
                            return ResultCode.Success;
                        }
                    }

                    // An empty result means the user was not found.
                    return ResultCode.DoesntExist;
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                ctx.Log(ELogLevel.Error, this,
                    "Database exception when validate credentials: {0}", new object[] { ex.Message });
                return ResultCode.Error;
            }
        }

        /// <summary>
        /// Normalize parameter placehoders
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private static string FixupQueryArgs(string query)
        {
            // Two successive first-occurrence replacements, so "user = %s AND realm = %s" becomes
            // "user =  @USERNAME AND realm = @REALM"; a query with a single %s only gets
            // @USERNAME.
            query = ServerTools.ReplaceFirstOccurrence(query, @"%s", @" @USERNAME");  // database query that takes a username and returns a single string containing the corresponding password
            return ServerTools.ReplaceFirstOccurrence(query, @"%s", @"@REALM");  // database query that takes a username and realm, and returns a single string containing the corresponding password hash
        }
        
        /// <summary>
        /// Readonly boxes, so Attach and the setters change their contents and never swap the
        /// instances.
        /// </summary>
        private readonly StringBox _pwQuery = new StringBox();
        private readonly StringBox _pwRealmQuery = new StringBox();
    }
}
