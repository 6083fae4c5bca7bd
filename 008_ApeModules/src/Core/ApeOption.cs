/*
 * Immutable description of one option: its name, scope, access kind, override rule and note.
 */
using System;
using System.Xml.XPath;

namespace Core {
	internal struct ApeOption {
		private readonly string name;
		private readonly ContentCategory scope;
		private readonly FileAccessFlags kind;
		private readonly Talvotra.Ape.EAllowOverride allowOverride;
		private readonly string note;

		/// <summary>
		/// Forwards to the full constructor with an empty note.
		/// </summary>
		[Obsolete]
		public ApeOption(string name,ContentCategory scope,FileAccessFlags kind,Talvotra.Ape.EAllowOverride allowOverride) : this(name,scope,kind,allowOverride,"") {
		}
		public ApeOption(string name, ContentCategory scope, FileAccessFlags kind, Talvotra.Ape.EAllowOverride allowOverride, string note) {
			// The name is lower-cased with the invariant culture, so "MaxSize" is stored as
			// "maxsize"; a null name throws here, and default(ApeOption) has a null Name.
			this.name=name.ToLowerInvariant();
			this.scope=scope;
			this.kind=kind;
			this.allowOverride=allowOverride;
			this.note = note;
		}
		public string Name {
			get { return name; }
		}
		public FileAccessFlags Kind {
			get { return kind; }
		}
		public Talvotra.Ape.EAllowOverride AllowOverride {
			get { return allowOverride; }
		}
		public ContentCategory Scope {
			get { return scope; }
		}
		public string Note {
			get { return note; }
		}
	}
}
