/*
 * Parses one RewriteMap definition of the form type:source, resolving file-backed sources to
 * physical paths that are registered as file dependencies, and picks the transform that Rewrite
 * later hands each value to. SelectImplementation runs last in the constructor and needs mapType
 * and mapSource already set; any unsupported type or internal function makes it throw.
 */
using System.Text.RegularExpressions;
using System.Web;
using Http;

namespace Modules
{
  internal sealed class RewriteMapEntry
  {
    public RewriteMapEntry(Core.IUrlContext context, string mapName, string definition, string flags)
    {
      // The map name is stored lowercased, e.g. "UserMap" becomes "usermap", and Extension returns
      // it.
      name = mapName.ToLowerInvariant();
      source = definition;

      // The pattern's first group is taken as the map type and its second as the source; a
      // definition it does not match is rejected.
      Match match = Http.DirectivePatterns.MapTypePattern.Match(definition);
      if (match.Success)
      {
        GroupCollection groups = match.Groups;
        mapType = groups[1].Value.ToLowerInvariant();
        // Only the file-backed types are mapped to a physical path and watched as a file
        // dependency; every other type keeps its source as written.
        if ("txt" == mapType || "txt_rev" == mapType || "rnd" == mapType)
        {
          mapSource = context.MapPath(groups[2].Value);
          context.AddFileDependency(mapSource);
        }
        else
        {
          if ("dbd" == mapType)
          {
            mapSource = groups[2].Value;
          }
          else
          {
            mapSource = groups[2].Value;
          }
        }
      }
      else
      {
        throw new App.Errors.ArgumentFormatException("Unsupported map type");
      }

      // Any "nc" in the flags, in any case, turns on case-insensitive lookup, e.g. "[NC]".
      if (flags.IndexOf("nc", System.StringComparison.OrdinalIgnoreCase) >= 0)
      {
        ignoreCase = true;
      }

      SelectImplementation();
    }
    public string Extension { get { return name; } }
    public override string ToString()
    {
      // The line is wrapped in HTML code and bold tags; DescribeMap gives the same line as plain
      // text without the [NC] flag.
      return string.Format("<code>RewriteMap <b>{0}</b> {1}:{2} {3}</code>", name, mapType, mapSource, ignoreCase ? " [NC]" : "");
    }

    public void SelectImplementation()
    {
      string kind;
      if (null != (kind = mapType))
      {
        if (kind == "txt")
        {
          transform = new TextMapFilter(mapSource, ignoreCase, false);
          return;
        }
        if (kind == "txt_rev")
        {
          transform = new TextMapFilter(mapSource, ignoreCase, true);
          return;
        }
        if (kind == "rnd")
        {
          transform = new RandomMapFilter(mapSource, ignoreCase);
          return;
        }
        if (kind == "dbd")
        {
          transform = new DbdMapFilter(mapSource, ignoreCase);
          return;
        }
        // Internal function names are compared case-sensitively, unlike the type, so "int:toupper"
        // works and "int:ToUpper" throws.
        if (kind == "int")
        {
          string function;
          if (null != (function = mapSource))
          {
            if (function == "toupper")
            {
              transform = UpperCaseFilter.Instance;
              return;
            }
            if (function == "tolower")
            {
              transform = LowerCaseFilter.Instance;
              return;
            }
            if (function == "escape")
            {
              transform = UrlEncodeFilter.Instance;
              return;
            }
            if (function == "unescape")
            {
              transform = UrlDecodeFilter.Instance;
              return;
            }
            if (function == "slug")
            {
              transform = HtmlDecodeFilter.Instance;
              return;
            }
          }
        }
      }

      // Reached for an unknown type or an unknown int function.
      throw new App.Errors.ArgumentFormatException("Unsupported map type");
    }

    public string Rewrite(Core.IRequestContext context, string value)
    {
      // Each call goes straight to the transform chosen by SelectImplementation.
      return transform.RewritePath(context, value);
    }

    public string DescribeMap()
    {
      return string.Format("RewriteMap {0} {1}:{2}", name, mapType, mapSource);
    }
    private readonly string name;
    private readonly string mapType;
    private readonly string source;
    private readonly string mapSource;
    private readonly bool ignoreCase;
    private ApeModules.IPathResolver transform;
  };
}
