/*
 * Declares a single directive, exampledirective, that is allowed in every context and accepted
 * without storing anything. Build returns a fresh DirectiveContext for each configuration context.
 * HandleDirective accepts only that name and ignores its arguments. The context cannot be
 * evaluated or described, since both calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Core;
using Talvotra.Ape;

namespace ApeModules
{
	internal sealed class ExampleDirectiveModule : LoggerBase, IRuleSet
	{
		internal const string DirectiveName = "exampledirective";
		internal static readonly string ModuleId = "example_module";
		private readonly ApeOption[] m_directives = new ApeOption[] { 
			new ApeOption("exampledirective", ContentCategory.SingleArgument, FileAccessFlags.All, Talvotra.Ape.EAllowOverride.Options, "Dummy directive") };
		public ApeOption[] Directives { get { return m_directives; } }
		public string ModuleName { get { return ModuleId; } }
		public string SourceFile { get { return "modules/mod_example.c"; } }
		public CachePolicyFlags Kind { get { return CachePolicyFlags.None; } }

		public IPolicy Build(IUrlContext ctx) { return new DirectiveContext(); }

		public bool HandleDirective(IUrlContext ctx, IPolicy FSTCtxt, string cmd, List<String> args, Talvotra.Ape.ELimit Limit)
		{
			DirectiveContext dirconfig = (DirectiveContext) FSTCtxt;
			var command = cmd;
			switch (command)
			{
				// Accepting just means returning true, and other names return false.
				case "exampledirective":  return true;
				default: return false;
			}
		}

		public override string ToString() { return ModuleId; }
	}


	internal sealed class DirectiveContext : LoggerBase, IPolicy
	{
		public Verdict Evaluate(IRequestContext ctx)
		{
			// Throws on every call, so this policy must not be evaluated.
			throw new NotSupportedException();
		}

		public string Describe(bool verbose)
		{
			throw new NotSupportedException();
		}

		public void Attach(IPolicy parent)
		{
			DirectiveContext parentConfig = (DirectiveContext) parent;
		}

		public override string ToString() { return ExampleDirectiveModule.ModuleId; }
	}
}
