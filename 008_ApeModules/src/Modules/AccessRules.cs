/*
 * Keeps a per-method Allow/Deny order plus the allow and deny rule lists for one scope. MergeFrom
 * can take all three from a parent, BuildDirectives writes them out as order, allow and deny
 * lines, and IsAllowed and IsDenied each test a request against one list.
 */
using Talvotra.Ape;

namespace Modules
{
  internal partial class AccessRules : Core.IPolicy
  {
    private PositionKind[] orders;
    public System.Collections.Generic.List<AccessRule> AllowRules;
    public System.Collections.Generic.List<AccessRule> DenyRules;

    public AccessRules()
    {
      // One order slot per HTTP method in Http.HttpResponses.HttpMethods, indexed the same way SetOrder
      // reads bits of an ELimit mask; every method starts as Deny.
      orders = new PositionKind[Http.HttpResponses.HttpMethods.Count];
      for (int i = 0; i < orders.Length; i++)
      {
        orders[i] = PositionKind.Deny;
      }
      AllowRules = new System.Collections.Generic.List<AccessRule>();
      DenyRules = new System.Collections.Generic.List<AccessRule>();
    }

    public bool InheritParent { get { return inheritParent; } set { inheritParent = value; } }
    public PositionKind[] Orders { get { return orders; } set { orders = value; } }

    public override string ToString()
    {
      return "mod_authz_host";
    }
    public void MergeFrom(Core.IPolicy parent)
    {
      // A parent that is not an AccessRules leaves this object unchanged.
      AccessRules other = parent as AccessRules;
      if (other == null)
      {
        return;
      }

      // A parent that still inherits contributes nothing; only a parent with its own settings is
      // copied.
      if (other.inheritParent)
      {
        return;
      }

      inheritParent = false;
      // The array and lists are assigned, not copied, so afterwards this object and the parent
      // share them and a later change through either shows in both.
      orders = other.orders; AllowRules = other.AllowRules; DenyRules = other.DenyRules;
    }
    public string BuildDirectives(bool verbose)
    {
      System.Text.StringBuilder builder = new System.Text.StringBuilder();
      AppendOrder(builder);
      AppendRules(builder, "Allow", AllowRules);
      AppendRules(builder, "Deny", DenyRules);
      return builder.ToString();
    }

    private static string GetOrderLine(PositionKind order)
    {
      PositionKind current = order;
      // Values other than Allow and Deny give an empty line.
      switch (current)
      {
        case PositionKind.Allow:
          return "Order allow,deny";
        case PositionKind.Deny:
          return "Order deny,allow";
        default:
          return string.Empty;
      }
    }

    private static Core.Verdict GetModuleResult()
    {
      return Core.Verdict.Host;
    }

    public bool IsAllowed(Core.IRequestContext context) { return Matches(context, AllowRules); }
    public bool IsDenied(Core.IRequestContext context) { return Matches(context, DenyRules); }

    public void SetOrder(PositionKind order, ELimit limit)
    {
      // Example: a limit of 5 (bits 0 and 2) sets orders[0] and orders[2] and leaves the other
      // slots as they were.
      for (int x = 0; x < Http.HttpResponses.HttpMethods.Count; x++)
      {
        // Only the first Http.HttpResponses.HttpMethods.Count bits are read; higher bits in limit are
        // ignored.
        if (0 != ((1 << x) & (int)limit))
        {
          orders[x] = order;
        }
      }
    }
    /// <summary>
    /// Starts true; MergeFrom clears it only after copying a parent's settings.
    /// </summary>
    private bool inheritParent = true;
  }
}
