/*
 * Declares marker and metadata attributes: three flag attributes for constructors and methods, a
 * product-name attribute for types, three attributes with default usage, and two repeatable
 * assembly attributes carrying a string.
 */
using System;

namespace Attributes {
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
	public class SkipCheckAttribute : Attribute {}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
	public class ProtectAttribute : Attribute {}

	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
	public class VerifyAttribute : Attribute {}

	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Enum|AttributeTargets.Interface|AttributeTargets.Delegate)]
	public class ProductNameAttribute : Attribute {
		private string nsp;
		public ProductNameAttribute(string ns) {
			nsp=ns;
		}
		public string ProductName {
			get { return nsp; }
		}
	}
	/// <summary>
	/// With no AttributeUsage it falls back to the defaults: any target, but only once per target.
	/// </summary>
	public class NoteAttribute : Attribute {
		private string _m_sig;
		public NoteAttribute(string _signature) {
			_m_sig=_signature;
		}
		public string Text {
			get { return _m_sig; }
		}
	}
	public class OptionalAttribute:Attribute {
	}
	public class TrialAttribute:Attribute {
	}
	/// <summary>
	/// AllowMultiple lets one assembly carry several tags, each read through Tag.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class AssemblyTagAttribute : Attribute {
		/// <summary>
		/// The constructor always overwrites this initial Empty value, so passing null yields a
		/// null Tag.
		/// </summary>
		string value = string.Empty;
		public AssemblyTagAttribute(string v) {
			value=v;
		}
		public string Tag {
			get { return value; }
		}
	}
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
	public class AssemblyNoteAttribute : Attribute {
		string value = string.Empty;
		public AssemblyNoteAttribute(string v) {
			value=v;
		}
		public string Note {
			get { return value; }
		}
	}
}
