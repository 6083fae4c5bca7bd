/*
 * Holds one module's configuration values and exposes them as typed properties. Each value sits in
 * a box object seeded with a default. The two name/value collections are read-only references that
 * callers fill in place. Evaluate always throws NotSupportedException, and ToString returns
 * AuthModuleNames.ModuleName rather than a value from these settings.
 */
using System;
using System.Collections.Specialized;
using Core;
using Http;

namespace ApeModules
{
	sealed class ModuleSettings : LoggerBase, IPolicy
	{
		/// <summary>
		/// These defaults seed the boxes below. A property setter replaces the value inside a box,
		/// never the box itself.
		/// </summary>
		private const int DefaultCapacity = 300;
		private const int DefaultDepth = 2;
		private const int DefaultLevel = 1;
		private const int DefaultRetries = 10;

		private readonly ObjectBox context = new ObjectBox(null);
		private readonly StringBox label = new StringBox(string.Empty);
		private readonly BoolBox isEnabled = new BoolBox(true);
		private readonly IntBox capacity = new IntBox(DefaultCapacity);
		private readonly IntBox depth = new IntBox(DefaultDepth);
		private readonly IntBox level = new IntBox(DefaultLevel);
		private readonly IntBox retries = new IntBox(DefaultRetries);
		private readonly NameValueCollection variables = new NameValueCollection();
		private readonly NameValueCollection attributes = new NameValueCollection();

		/// <summary>
		/// The getter casts the stored object, so it yields null until a context has been assigned.
		/// </summary>
		public ModuleContext Context
		{
			get { return (ModuleContext)context.Value; }
			set { context.Value = value; }
		}

		public string Label
		{
			get { return label; }
			set { label.Value = value; }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled.Value = value; }
		}

		public NameValueCollection Variables
		{
			get { return variables; }
		}

		public NameValueCollection Attributes
		{
			get { return attributes; }
		}

		public int Capacity
		{
			get { return capacity; }
			set { capacity.Value = value; }
		}

		public int Depth
		{
			get { return depth; }
			set { depth.Value = value; }
		}

		public int Retries
		{
			get { return retries; }
			set { retries.Value = value; }
		}

		public int Level
		{
			get { return level; }
			set { level.Value = value; }
		}

		public Verdict Evaluate(IRequestContext requestContext)
		{
			throw new NotSupportedException();
		}

		public override string ToString()
		{
			return AuthModuleNames.ModuleName;
		}
	}
}
