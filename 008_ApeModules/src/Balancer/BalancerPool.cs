/*
 * Represents one named pool of backend members together with its selection settings. Configuration
 * fills it through ApplyParameter and AddMember, MergeFrom combines pools and the second
 * constructor copies one. AddMemberOrDefault chooses a member per request: a sticky member from
 * the request context first, otherwise one picked by the configured lbmethod.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Balancer {
  internal partial class BalancerPool {
    public BalancerPool(string name) {
      key = name;
      members = new List<BalancerMember>();
    }

    /// <summary>
    /// The copy gets its own member list, so later additions to either pool do not appear in the
    /// other.
    /// </summary>
    public BalancerPool(BalancerPool other) {
      key = other.key;
      stickySessionId = other.stickySessionId;
      routeRegex = other.routeRegex;
      failover = other.failover;
      maxAttempts = other.maxAttempts;
      method = other.method;
      members = new List<BalancerMember>();
      members.AddRange(other.members);
    }

    public string Key {
      get { return key; }
    }

    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("Balancer '" + key + '\'');
      foreach (BalancerMember member in members) {
        builder.AppendLine(string.Format("\t{0}", member));
      }

      return builder.ToString();
    }

    public void MergeFrom(BalancerPool other) {
      members.AddRange(other.members);
    }

    public BalancerMember AddMember(string url) {
      BalancerMember member = new BalancerMember(this, url);
      // Worker statistics are created only while byresponsetime is in effect (the default), so
      // lbmethod should be set before members are added.
      if (LogDetail.ByLatency == method) {
        member.CreateWorkerStats();
      }

      members.Add(member);
      return member;
    }

    public List<BalancerMember> Members {
      get { return members; }
    }

    public int GetMemberCount() {
      return members.Count;
    }

    public BalancerMember AddMemberOrDefault(string route, PassRule rule, Core.IRequestContext context) {
      // A null or empty route yields null without consulting the pool.
      if (string.IsNullOrEmpty(route)) {
        return null;
      }

      return FindStickyMember(context) ?? SelectByMethod();
    }

    private BalancerMember FindMember(string route) {
      return FindMember(route, defaultLimit);
    }

    private BalancerMember SelectByMethod() {
      switch (method) {
        case LogDetail.ByTraffic:
          return SelectByTraffic();
        case LogDetail.Random:
          return SelectRandomly();
        case LogDetail.ByRequests:
          return SelectByRequests();
        // The default byresponsetime method lands here.
        default:
          return SelectByResponseTime();
      }
    }

    /// <summary>
    /// Returns null on success or an error message otherwise, and names and values are matched
    /// case-insensitively.
    /// </summary>
    public string ApplyParameter(string name, string value) {
      switch (name.ToLowerInvariant()) {
        case "stickysession":
          stickySessionId = value;
          break;
        case "routeregex":
          // An invalid pattern makes the Regex constructor throw rather than return a message.
          routeRegex = new Regex(value, RegexOptions.IgnoreCase | RegexOptions.Compiled);
          break;
        case "nofailover":
          switch (value.ToLowerInvariant()) {
            case "on":
              failover = true;
              break;
            case "off":
              failover = false;
              break;
            default:
              return "failover must be On|Off";
          }

          break;
        case "maxattempts":
          // TryParse writes the field even when the value is rejected: unparsable text leaves 0
          // and a negative number stays stored, while the error text is still returned.
          if (int.TryParse(value, out maxAttempts) && maxAttempts >= 0) {
            break;
          }

          return "maximum number of attempts must be a positive number";
        case "lbmethod":
          switch (value.ToLowerInvariant()) {
            case "bytraffic":
              method = LogDetail.ByTraffic;
              break;
            case "byrequests":
              method = LogDetail.ByRequests;
              break;
            case "random":
              method = LogDetail.Random;
              break;
            case "byresponsetime":
              method = LogDetail.ByLatency;
              break;
            default:
              return "unknown lbmethod";
          }

          break;
        default:
          return "Unknown parameter";
      }

      return null;
    }

    private readonly string key;
    private readonly List<BalancerMember> members;

    public string stickySessionId;
    public Regex routeRegex;
    public bool failover;

    /// <summary>
    /// Limit passed to FindMember when it is called with a route only.
    /// </summary>
    private readonly int defaultLimit = 10;
    public int maxAttempts = 1;

    public LogDetail method = LogDetail.ByLatency;
  }
}
