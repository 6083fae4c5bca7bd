/*
 * Collects the names of output filters asked for during a request and, at Install, turns them into
 * module streams chained over the response filter. Exists and Contains queue names into two
 * separate lists and always answer true. Install resolves only the primary list, through the
 * provider of the request's primary block, while Flush and Clear empty the primary and secondary
 * lists respectively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;

namespace Ape.Web
{
	internal class FilterPipeline : IBodyBuffer
	{
		private readonly RequestContext context;
		
		private readonly List<string> primaryNames = new List<string>();
		
		private readonly List<ModuleStream> primaryStreams = new List<ModuleStream>();
		
		private readonly List<string> secondaryNames = new List<string>();
		
		private readonly List<ModuleStream> secondaryStreams = new List<ModuleStream>();

		
		internal FilterPipeline(RequestContext requestContext)
		{
			context = requestContext;
		}

		/// <summary>
		/// Streams are sorted first, then linked from last to first, so index 0 ends up outermost.
		/// For example, [A, B] gives B wrapping inner and A wrapping B, and writes pass A, then B,
		/// then inner.
		/// </summary>
		private Stream ChainStreams(Stream inner)
		{
			if (primaryStreams.Count > 0)
			{
				primaryStreams.Sort(ItemComparer.Instance);
				Stream current = inner;
				for (int index = primaryStreams.Count - 1; index >= 0; index--)
				{
					primaryStreams[index].SetInnerStream(current);
					current = primaryStreams[index];
				}
				return current;
			}
			return inner;
		}

		/// <summary>
		/// Makes the recorded output filters through the resolvers the modules registered under
		/// their names and puts their chain over the response.
		/// </summary>
		internal void Install()
		{
			if (primaryNames.Count == 0) return;
			// Names are deduplicated ignoring case, and lookups use the lowercase form. A name
			// with no resolver, or whose resolver returns null, is skipped without error.
			foreach (string name in new HashSet<string>(primaryNames, StringComparer.OrdinalIgnoreCase))
			{
				IResolver resolver = context.Primary.GetProvider().FindEntry(name.ToLowerInvariant());
				ModuleStream stream = resolver == null ? null : resolver.Resolve(context, name);
				if (stream != null) primaryStreams.Add(stream);
			}
			// Clearing the names makes a second Install with nothing newly queued return at once,
			// instead of resolving the same filters again.
			primaryNames.Clear();
			if (primaryStreams.Count > 0) context.Response.Filter = ChainStreams(context.Response.Filter);
		}

		/// <summary>
		/// Only records the name; resolution waits for Install, so the true answer says nothing
		/// about whether a filter exists.
		/// </summary>
		public bool Exists(string name)
		{
			primaryNames.Add(name);
			return true;
		}
		
		public void Flush()
		{
			primaryNames.Clear();
			primaryStreams.Clear();
		}
		
		/// <summary>
		/// Records into the secondary lists, which Install does not read.
		/// </summary>
		public bool Contains(string name)
		{
			secondaryNames.Add(name);
			return true;
		}
		
		public void Clear()
		{
			secondaryNames.Clear();
			secondaryStreams.Clear();
		}
	}
}
