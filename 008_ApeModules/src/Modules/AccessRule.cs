/*
 * Holds one access rule for a set of methods, parsed from an env=NAME, all, or network/host value;
 * ToString writes the rule back out in the same form.
 */
using System.Web;
using Talvotra.Ape;

namespace Modules
{
  internal class AccessRule
  {
    public ELimit Limit
    {
      get { return limit; }
    }

    public override string ToString()
    {
      string text = string.Empty;
      // Any mode other than these three leaves the text empty.
      switch (mode)
      {
        case Anchor.EnvVar:
          text = string.Format("env={0}", envName);
          break;
        case Anchor.All:
          text = "all";
          break;
        case Anchor.NetMask:
          text = network.ToString();
          break;
      }
      return text;
    }
    /// <summary>
    /// Always returns true; "env=" is checked first, then "all", and any other value goes to
    /// Http.HandlerFactory as a network or host pattern.
    /// </summary>
    public bool Parse(string value, ELimit methods)
    {
      // The method mask is stored before the value is examined, so every form of rule keeps it.
      limit = methods;
      if (value.StartsWith("env=", System.StringComparison.OrdinalIgnoreCase))
      {
        mode = Anchor.EnvVar;
        // Drops the four-character prefix and keeps the rest as written, e.g. "ENV=local" gives
        // "local".
        envName = value.Substring(4);
        return true;
      }
      if (value.Equals("all", System.StringComparison.OrdinalIgnoreCase))
      {
        mode = Anchor.All;
        return true;
      }
      network = Http.HandlerFactory.Create(value);
      mode = Anchor.NetMask;
      return true;
    }
    protected Anchor mode;
    protected string envName;
    protected ELimit limit;
    protected Http.IPatternMatcher network;
  }
}
