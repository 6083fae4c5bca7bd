using Core;

namespace ApeModules {
    internal sealed class DbdExecContext : LoggerBase, IPolicy {
        public string Describe(bool html) {
            return string.Empty;
        }

        /// <summary>
        /// Runs the statement named by the dbd_execute variable (a DBDPrepareSQL label, or the SQL
        /// itself) on a dbd connection; a database error is logged and the request goes on.
        /// </summary>
        public Core.Verdict Evaluate(Core.IRequestContext context) {
            Ape.Web.RequestContext request = (Ape.Web.RequestContext)context;
            string sql;
            if (!request.Store.TryGet(DbdExecModule.ExecuteName, out sql) && !request.Store.TryGet(DbdExecModule.RedirectExecuteName, out sql))
                return Verdict.Continue;
            Modules.DbdConfig dbd = request.Primary.GetNode(Modules.DbdModule.ModuleNameValue) as Modules.DbdConfig;
            if (dbd != null && dbd.ExtraSettings[sql] != null) sql = dbd.ExtraSettings[sql];
            try {
                using (System.Data.Common.DbConnection connection = context.AccessDatabaseConnection()) {
                    System.Data.Common.DbCommand command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            } catch (System.Data.Common.DbException e) {
                context.Log(Talvotra.Ape.ELogLevel.Error, this, "dbd_execute failed: {0}", e.Message);
            }
            return Verdict.Continue;
        }
        /// <summary>
        /// Holds no state, so merging from another scope does nothing.
        /// </summary>
        public void Attach(IPolicy other) {
        }

        public override string ToString() {
            return DbdExecModule.ModuleName;
        }
    }
}
