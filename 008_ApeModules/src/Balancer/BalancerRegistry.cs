using System;
using System.Collections.Generic;
using System.Text;

namespace Balancer {
  /// <summary>
  /// Balancers.
  /// </summary>
  internal class BalancerRegistry {
    public BalancerRegistry() {
      balancers = new Dictionary<string, BalancerPool>();
    }

    public Dictionary<string, BalancerPool> Entries {
      get { return balancers; }
    }

    public override string ToString() {
      StringBuilder builder = new StringBuilder();
      foreach (string name in balancers.Keys) {
        builder.Append(balancers[name]);
      }

      return builder.ToString();
    }

    private static string GetName(string url) {
      int slash = url.IndexOf('/', 11);
      if (slash == -1) {
        return url.Substring(11).ToLowerInvariant();
      }

      return url.Substring(11, slash - 11).ToLowerInvariant();
    }

    public BalancerPool GetOrCreate(string url) {
      url = GetName(url);
      if (balancers.ContainsKey(url)) {
        return balancers[url];
      }

      BalancerPool pool = new BalancerPool(url);
      balancers.Add(url, pool);
      return pool;
    }

    public BalancerPool FindBalancer(string url) {
      if (!url.StartsWith("balancer://")) {
        return null;
      }

      string name = GetName(url);
      if (balancers.ContainsKey(name)) {
        BalancerPool pool = balancers[name];
        // A pool with no members is treated as absent so callers fall back to non-balanced
        // handling.
        if (pool.GetMemberCount() > 0) {
          return pool;
        }
      }

      return null;
    }

    private readonly Dictionary<string, BalancerPool> balancers;
  }
}
