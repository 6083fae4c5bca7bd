/*
 * Defines the DOS* directives of a request-rate blocker and writes their parsed values into a
 * RequestHandler policy. The constructor lists the eleven directives and their argument shapes.
 * HandleDirective matches the directive name exactly against lowercase constants and converts the
 * first argument, except for DOSWhitelist, which takes every argument. DOSHashTableSize also
 * resizes the shared ClientTable at once, and DOSLogDir sets a static folder shared by every
 * policy. Build gives each configuration scope a new, empty RequestHandler, which Attach later
 * merges with its parent.
 */
using System;
using Core;

namespace ApeModules
{
	internal sealed class EvasiveModule: LoggerBase, IRuleSet
	{
		public EvasiveModule()
		{
			// Every directive is accepted in any file context under the Limit override category.
			const FileAccessFlags all = FileAccessFlags.All;
			const Talvotra.Ape.EAllowOverride limit = Talvotra.Ape.EAllowOverride.Limit;
			handlers = new ApeOption[] {
				new ApeOption(DosHashTableSize, ContentCategory.Take1, all, limit, "Size of the client table"),
				new ApeOption(DosPageCount, ContentCategory.Take1, all, limit, "Requests for one page in the page interval before a client is blocked"),
				new ApeOption(DosSiteCount, ContentCategory.Take1, all, limit, "Requests in the site interval before a client is blocked"),
				new ApeOption(DosPageInterval, ContentCategory.Take1, all, limit, "Page interval in seconds"),
				new ApeOption(DosSiteInterval, ContentCategory.Take1, all, limit, "Site interval in seconds"),
				new ApeOption(DosBlockingPeriod, ContentCategory.Take1, all, limit, "Seconds a blocked client is refused"),
				new ApeOption(DosWhitelist, ContentCategory.Iterate, all, limit, "Clients never blocked"),
				new ApeOption(DosLogDir, ContentCategory.Take1, all, limit, "Folder of mod_evasive.log"),
				new ApeOption(DosCloseSocket, ContentCategory.Flag, all, limit, "Closes the connection of a refused request"),
				new ApeOption(DosEmailNotify, ContentCategory.Take1, all, limit, "E-mail notification (not sent by this module)"),
				new ApeOption(DosSystemCommand, ContentCategory.Take1, all, limit, "Command run when a client is blocked; %s is its address"),
			};
		}

		/// <summary>
		/// The policy must be a RequestHandler or the cast throws. Unknown names return false so
		/// that other handlers can take them.
		/// </summary>
		public bool HandleDirective(Core.IUrlContext context, Core.IPolicy policy, string directive, System.Collections.Generic.List<string> arguments, Talvotra.Ape.ELimit limit)
		{
			RequestHandler config = (RequestHandler)policy;
			switch (directive)
			{
				case DosHashTableSize:
					// Convert.ToInt32 throws on non-numeric text. The new size reaches the
					// process-wide table immediately, whatever scope the directive appears in.
					config.BufferLimit = ModuleConverter.ParseInt(arguments[0]);
					ClientTable.SetCapacity(config.BufferLimit);
					return true;
				case DosPageCount:
					// Property names differ from directive names: page count goes to HitCount,
					// site count to ByteCount, page interval to MeanRate, site interval to
					// PeakRate, and blocking period to RollingRate.
					config.HitCount = ModuleConverter.ParseIntValue(arguments[0]);
					return true;
				case DosSiteCount:
					config.ByteCount = ModuleConverter.ParseIntField(arguments[0]);
					return true;
				case DosPageInterval:
					config.MeanRate = ModuleConverter.ParseDouble(arguments[0]);
					return true;
				case DosSiteInterval:
					config.PeakRate = ModuleConverter.ParseDoubleValue(arguments[0]);
					return true;
				case DosBlockingPeriod:
					config.RollingRate = ModuleConverter.ParseDoubleField(arguments[0]);
					return true;
				case DosWhitelist:
					// Each argument becomes one matcher, and repeated directives keep appending.
					foreach (string client in arguments) config.Events.Add(Http.HandlerFactory.Create(client));
					return true;
				case DosLogDir:
					// Stored in a static field, so the last DOSLogDir processed applies to all
					// scopes; the path is resolved through the context.
					moduleTag = context.Resolve(arguments[0]);
					return true;
				case DosCloseSocket:
					// Only "on", in any case, turns the setting on; any other word turns it off.
					config.Enabled = ModuleConverter.AreEqual(ModuleConverter.ToLowerText(arguments[0]), "on");
					return true;
				case DosEmailNotify:
					// Accepted so that the configuration loads, but nothing is stored.
					return true;
				case DosSystemCommand:
					// Kept verbatim; "%s" is replaced with the client address only when a block
					// happens.
					config.Label = arguments[0];
					return true;
			}
			return false;
		}

		internal const string DosHashTableSize = "doshashtablesize";
		internal const string DosPageCount = "dospagecount";
		internal const string DosSiteCount = "dossitecount";
		internal const string DosPageInterval = "dospageinterval";
		internal const string DosSiteInterval = "dossiteinterval";
		internal const string DosBlockingPeriod = "dosblockingperiod";
		internal const string DosWhitelist = "doswhitelist";
		internal const string DosLogDir = "doslogdir";
		internal const string DosCloseSocket = "dosclosesocket";
		internal const string DosEmailNotify = "dosemailnotify";
		internal const string DosSystemCommand = "dossystemcommand";

		internal static readonly string DefaultModuleName = "evasive_module";

		internal static readonly string StatusName = "mod_evasive_status";

		internal static readonly string LogFileName = "mod_evasive.log";

		private static string moduleTag;

		private readonly ApeOption[] handlers;

        public override string ToString() => EvasiveModule.ModuleConverter.GetModuleName(this);

        public string ModuleName => DefaultModuleName;

        public string SourceFile => "modules/mod_evasive.c";

        public ApeOption[] Directives => handlers;

        public CachePolicyFlags Kind => CachePolicyFlags.BeginRequest;

        public static string ModuleTag => moduleTag;

        public IPolicy Build(IUrlContext context) => new RequestHandler();

        /// <summary>
        /// Thin wrappers over Convert. ToLowerText casts its argument to string, so a non-string
        /// value throws.
        /// </summary>
        internal class ModuleConverter
		{
            internal static int ParseInt(string value)
            {
                return Convert.ToInt32(value);
            }

            internal static int ParseIntValue(string value)
            {
                return Convert.ToInt32(value);
            }

            internal static int ParseIntField(string value)
            {
                return Convert.ToInt32(value);
            }

            internal static double ParseDouble(string value)
            {
                return Convert.ToDouble(value);
            }

            internal static double ParseDoubleValue(string value)
            {
                return Convert.ToDouble(value);
            }

            internal static double ParseDoubleField(string value)
            {
                return Convert.ToDouble(value);
            }

            internal static string ToLowerText(object value)
            {
                return ((string)value).ToLowerInvariant();
            }

            internal static bool AreEqual(string left, string right)
            {
                return left == right;
            }

            internal static string GetModuleName(object module)
            {
                // Ignores its argument and always returns the default module name.
                return EvasiveModule.DefaultModuleName;
            }
        }
	}
}
