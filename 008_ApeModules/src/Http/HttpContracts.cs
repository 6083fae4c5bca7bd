using Core;

namespace Http
{
	/// <summary>
	/// Matches a text (a client address or host name) against one pattern.
	/// </summary>
	internal interface IPatternMatcher
	{
		bool Matches(string value);
	}

	/// <summary>
	/// Kinds of links in a page (the same values as 009's EScopeType).
	/// </summary>
	[System.Flags]
	internal enum ResponseOptionFlags
	{
		none = 0,
		a = 1,
		area = 2,
		basehref = 4,
		form = 8,
		frame = 16,
		head = 32,
		iframe = 64,
		img = 128,
		input = 256,
		link = 512,
		script = 1024,
		embedded = 2048,
		sitemap = 4096,
		all = 0xFFFFF,

		// Modules/ spellings (g.qp).
		None = none,
		A = a,
		Area = area,
		Base = basehref,
		Form = form,
		Frame = frame,
		IFrame = iframe,
		Img = img,
		Input = input,
		Link = link,
		Script = script,
		Embedded = embedded,
		Sitemap = sitemap,
		All = all,
	}

	/// <summary>The {name} of a %{name}x item (null for a %x item).</summary>
	internal sealed class RequestLevel
	{
		public readonly string Name;
		public RequestLevel(string name) { Name = name; }
	}

	/// <summary>Gives the value of a %x item of a template.</summary>
	internal delegate string RequestResolver(IRequestContext context, RequestLevel level);

	/// <summary>Gives the value of a %{name}x item of a template.</summary>
	internal delegate string VariableResolver(IRequestContext context, RequestLevel level);
}
