using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Core;
using Http;
using Talvotra.Ape;

namespace Modules
{
    /// <summary>
    /// Holds the two configured queries for basic-auth checks. It only validates credentials, so it
    /// never serves requests itself.
    /// </summary>
    internal class DbdAuthenticator : Core.IPolicy, ApeModules.IMatcher
    {
        #region Private fields

        private readonly Http.StringBox userPasswordQuery = new Http.StringBox();
        private readonly Http.StringBox userRealmQuery = new Http.StringBox();

        #endregion

        #region Public properties

        /// <summary>
        /// Query that must return a single result row having the password
        /// and optionally a storage mode (hash flag) for the username
        /// submitted by the client (which must be passed in as an SQL
        /// parameter)
        /// </summary>
        public string UserPasswordQuery
        {
            set
            {
                // Rewrites the first two %s placeholders into @USERNAME and @REALM so the query
                // can be run with named parameters.
                userPasswordQuery.Expression = prepareExpression(value);
            }
        }

        /// <summary>
        /// Query that must return a single result row to the client
        /// authenticating the user (if the row exists) or not (if the row
        /// doesn't exist). The query is able to test a password passed by
        /// the client, or (if the browser has supplied one) react based on
        /// the users existing ssl or cookie credentials, or some other
        /// external data.
        /// </summary>
        public string UserRealmQuery
        {
            set
            {
                userRealmQuery.Expression = prepareExpression(value);
            }
        }

        #endregion

        #region Implement Core.IPolicy

        public override string ToString()
        {
            return DbdAuthModule.ModuleIdentifier;
        }

        /// <summary>
        /// The source must be a DbdAuthenticator, or the cast throws InvalidCastException.
        /// </summary>
        public void CopyFrom(Core.IPolicy modConf)
        {
            DbdAuthenticator modSrc = (DbdAuthenticator)modConf;
            userPasswordQuery.CopyFrom(modSrc.userPasswordQuery);
            userRealmQuery.CopyFrom(modSrc.userRealmQuery);
        }

        public Core.Verdict ProcessRequest(IRequestContext core)
        {
            // This configuration object is used only through ApeModules.IMatcher, so a direct request
            // call is treated as an error.
            throw new NotSupportedException(DbdAuthModule.ModuleIdentifier + ": Unexcepted ProcessRequest call");
        }

        /// <summary>
        /// Emits a directive line only for a query that is set, so an empty configuration yields an
        /// empty string.
        /// </summary>
        public string BuildConfigString(bool pretty)
        {
            StringBuilder builder = new StringBuilder();

            if (!string.IsNullOrEmpty(userPasswordQuery))
            {
                builder.AppendFormat("AuthDBDUserPWQuery \"{0}\"", userPasswordQuery).AppendLine();
            }

            if (!string.IsNullOrEmpty(userRealmQuery))
            {
                builder.AppendFormat("AuthDBDUserRealmQuery \"{0}\"", userRealmQuery).AppendLine();
            }

            return builder.ToString();
        }

        public ApeModules.ResultCode ValidateCredentials(IRequestContext core, string user, string passwd, out string dbdpasswd)
        {
            // Set first so the out value is defined on every return path, including the error
            // paths.
            dbdpasswd = string.Empty;

            try
            {
                using (DbConnection connection = ValueAccessor.OpenDbdConnection(core))
                {
                    DbCommand command = connection.CreateCommand();
                    // Failures while building the command are logged as a bad query and reported
                    // as GENERAL rather than thrown.
                    try
                    {
                        command.CommandText = userRealmQuery.Expression;
                        command.CommandType = CommandType.Text;
                        DbParameter userNameParameter = command.CreateParameter();
                        userNameParameter.DbType = DbType.String;
                        userNameParameter.ParameterName = "@USERNAME";
                        userNameParameter.Value = user;
                        userNameParameter.Direction = ParameterDirection.Input;
                        DbParameter realmParameter = command.CreateParameter();
                        realmParameter.DbType = DbType.String;
                        realmParameter.ParameterName = "@REALM";
                        realmParameter.Value = passwd;
                        realmParameter.Direction = ParameterDirection.Input;

                        command.Parameters.Add(userNameParameter);
                        command.Parameters.Add(realmParameter);
                    }
                    catch (Exception ex)
                    {
                        core.Log(ELogLevel.error, this, "Bad AuthDBDUserRealmQuery query: {0}", new object[] { ex.Message });
                        return ApeModules.ResultCode.GENERAL;
                    }

                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // GetString(0) requires the first column to be a non-null string.
                            // Otherwise it throws, and only a DbException is caught below.
                            dbdpasswd = reader.GetString(0);
                            return ApeModules.ResultCode.OK;
                        }
                    }

                    return ApeModules.ResultCode.WRONG_PASS;
                }
            }
            catch (DbException ex)
            {
                core.Log(ELogLevel.error, this, "Database exception when validate credentials: {0}", new object[] { ex.Message });
                return ApeModules.ResultCode.GENERAL;
            }
        }

        private static string prepareExpression(string expression)
        {
            expression = Http.ServerTools.StrReplaceOrd(expression, "%s", " @USERNAME");
            return Http.ServerTools.StrReplaceOrd(expression, "%s", "@REALM");
        }

        #endregion
    }
}
