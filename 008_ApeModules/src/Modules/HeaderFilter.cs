/*
 * Per-context mime policy object that holds header rules as nested dictionaries of ConfigEntry
 * values, plus a boxed string setting and an enabled flag that starts off.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using System.Web;

namespace Modules {
	internal sealed class HeaderFilter : ApeModules.LoggerBase, Core.IPolicy {
		public HeaderFilter()
		{
		}

		/// <summary>
		/// Returns the live dictionary, so callers add and remove rules in place; there is no
		/// setter.
		/// </summary>
		public Dictionary<string, Dictionary<string, ConfigEntry>> HeaderRules
		{
			get
			{
				return this.headerRules_;
			}
		}

		readonly Http.StringBox setting = new Http.StringBox(string.Empty);

		public string Setting
		{
			get
			{
				return this.setting.Value;
			}
			set
			{
				this.setting.Value = value;
			}
		}

		readonly Http.BoolBox enabled = new Http.BoolBox(false);

		public bool Enabled
		{
			get
			{
				return this.enabled.Value;
			}
			set
			{
				this.enabled.Value = value;
			}
		}

		public override string ToString()
		{
			return MimeModule.MimeModuleName;
		}

		/// <summary>
		/// Only the name "send-as-is" switches the context to the SendAsIs handler; null or any
		/// other name leaves the context unchanged.
		/// </summary>
		private static void SetHandler(string handlerName, Core.IRequestContext context)
		{
			string name;
			if ((name = handlerName) != null) {
				if (!(name == "send-as-is")) {
					return;
				}
				context.SetHandlerType(Talvotra.Ape.EHandlerType.SendAsIs);
			}
		}

		private Dictionary<string, Dictionary<string, ConfigEntry>> headerRules_ = new Dictionary<string, Dictionary<string, ConfigEntry>>();
	}
}
