/*
 * Holds balancer defaults and a URL-scheme test, plus a per-member settings record filled by
 * calling ApplyParameter once per name/value pair. ApplyParameter lowercases the name, parses or
 * copies the value into the matching field, and returns null on acceptance or an error message
 * otherwise, leaving the caller to act on that message. Several names are accepted and discarded
 * so they do not fail as unknown. Helpers wraps the lowercasing, integer parsing and character
 * access that ApplyParameter relies on.
 */
using System;
using Core;

namespace Balancer
{
   internal class BalancerSettings
   {
      public const int DefaultInterval = 300;
      public const int DefaultIoBufferSize = 1024;
      public const int MaxBufferSize = 4096;
      public const int DefaultReceiveBufferSize = 1024;

      /// <summary>
      /// Case-insensitive prefix test: "Balancer:x" and "BALANCER:x" both qualify, while a URL with
      /// leading spaces does not.
      /// </summary>
      public static bool IsBalancerUrl(string url)
      {
         return url.StartsWith("balancer:", StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Settings for one balancer member; the field initializers supply the values kept when no
      /// parameter overrides them, e.g. LoadFactor 1 and MaxConnections 1.
      /// </summary>
      internal class BalancerMember
      {
         public int LoadFactor = 1;
         public int Retry = 60;
         public int TimeToLive = 0;
         public int MinConnections = 0;
         public int MaxConnections = 1;
         public int SoftMaxConnections = 1;
         public int AcquireTimeout = 0;
         public int ConnectTimeout = 0;
         public bool KeepAlive = false;
         public string Route = null;
         public string Redirect = null;
         public int StatusTtl = DefaultStatusTtl;
         /// <summary>
         /// StatusTtl reads this at construction; static fields are initialized before any instance
         /// exists, so the instance default is 300 even though this line comes after it.
         /// </summary>
         public static readonly int DefaultStatusTtl = 300;
         /// <summary>
         /// Bit set built only by the status parameter; it starts at the enum's default value.
         /// </summary>
         internal MatchFlags StatusFlags;

         /// <summary>Processes service control parameters</summary>
         /// <returns>null if the parameters are acceptable, error description if not.</returns>
         public string ApplyParameter(string name, string value)
         {
            string text;
            // Names match case-insensitively because the key is lowercased with the invariant
            // culture, so "LoadFactor" and "LOADFACTOR" reach the same case.
            switch (Helpers.ToLowerKey(name))
            {
               case "loadfactor":
                  // Parses straight into the field, then range-checks; e.g. "150" parses but fails
                  // the 1..100 check, so the message is returned.
                  if (Helpers.TryParseLoadFactor(value, out LoadFactor) && LoadFactor >= 1 && LoadFactor <= 100)
                     return null;
                  return "LoadFactor must be number between 1..100";
               case "retry":
                  if (Helpers.TryParseRetry(value, out Retry) && Retry >= 0)
                     return null;
                  return "Retry must be a positive value";
               case "ttl":
                  if (Helpers.TryParseTtl(value, out TimeToLive) && TimeToLive >= 1)
                     return null;
                  return "TTL must be at least one second";
               case "min":
                  if (Helpers.TryParseMin(value, out MinConnections) && MinConnections >= 0)
                     return null;
                  return "Min must be a positive number";
               case "max":
                  if (Helpers.TryParseMax(value, out MaxConnections) && MaxConnections >= 0)
                     return null;
                  return "Max must be a positive number";
               case "smax":
                  if (Helpers.TryParseSMax(value, out SoftMaxConnections) && SoftMaxConnections >= 0)
                     return null;
                  return "SMax must be a positive number";
               case "acquire":
                  if (Helpers.TryParseAcquire(value, out AcquireTimeout) && AcquireTimeout >= 1)
                     return null;
                  return "Acquire must be at least one milisecond";
               case "timeout":
                  if (Helpers.TryParseTimeout(value, out ConnectTimeout) && ConnectTimeout >= 1)
                     return null;
                  return "Timeout must be at least one second";
               // These names are accepted but discarded: the value is neither parsed nor stored,
               // so any text passes.
               case "iobuffersize":
                  return null;
               case "receivebuffersize":
                  return null;
               case "keepalive":
                  // The value is lowercased so "On", "ON" and "on" all select true; anything other
                  // than on or off returns the error.
                  text = Helpers.ToLowerValue(value);
                  if (text == null)
                     return "KeepAlive must be On|Off";
                  if (Helpers.EqualsOn(text, "on"))
                     KeepAlive = true;
                  else if (Helpers.EqualsOff(text, "off"))
                     KeepAlive = false;
                  else
                     return "KeepAlive must be On|Off";
                  return null;
               case "route":
                  // Stored verbatim with no validation; an empty value is kept as given.
                  Route = value;
                  return null;
               case "redirect":
                  Redirect = value;
                  return null;
               case "status":
                  // Status letters are read left to right; '+' or '-' switches whether later
                  // letters set or clear their flag, and the mode starts as set. For "d-s+e":
                  // Disabled set, Stopped cleared, InError set.
                  bool enable = true;
                  text = Helpers.ToLowerStatus(value);
                  // An empty value runs no iterations and returns null with StatusFlags unchanged.
                  for (int index = 0; index < Helpers.GetLength(text); index++)
                  {
                     char option = Helpers.GetCharAt(text, index);
                     switch (option)
                     {
                        case '+': enable = true; break;
                        case '-': enable = false; break;
                        case 'd':
                           if (enable)
                              StatusFlags |= MatchFlags.Disabled;
                           else
                              StatusFlags &= ~MatchFlags.Disabled;
                           break;
                        case 's':
                           if (enable)
                              StatusFlags |= MatchFlags.Stopped;
                           else
                              StatusFlags &= ~MatchFlags.Stopped;
                           break;
                        case 'e':
                           if (enable)
                              StatusFlags |= MatchFlags.InError;
                           else
                              StatusFlags &= ~MatchFlags.InError;
                           break;
                        case 'h':
                           if (enable)
                              StatusFlags |= MatchFlags.HotStandby;
                           else
                              StatusFlags &= ~MatchFlags.HotStandby;
                           break;
                        case 'i':
                           if (enable)
                              StatusFlags |= MatchFlags.IgnoreErrors;
                           else
                              StatusFlags &= ~MatchFlags.IgnoreErrors;
                           break;
                        // Any other character, including a space, ends parsing with an error;
                        // flags changed by earlier letters stay as they are.
                        default:
                           return "Unknown status parameter option";
                     }
                  }
                  return null;
               case "statusttl":
                  // Zero is accepted here, unlike ttl and timeout, which need at least 1.
                  if (Helpers.TryParseStatusTtl(value, out StatusTtl) && StatusTtl >= 0)
                     return null;
                  return "update status interval (statusttl) must be a positive number";
               case "flushpackets":
                  return null;
               case "flushwait":
                  return null;
               case "lbset":
                  return null;
               case "ping":
                  return null;
               // Unrecognized names, after lowercasing, return an error and change no field.
               default:
                  return "Unknown parameter";
            }
         }

         /// <summary>
         /// Thin wrappers for ApplyParameter; each parse helper is int.TryParse with its default
         /// integer style, so "1,000" fails while " 5 " succeeds.
         /// </summary>
         internal class Helpers
         {
            internal static string ToLowerKey(string text)
            {
               return text.ToLowerInvariant();
            }

            internal static bool TryParseLoadFactor(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseRetry(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseTtl(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseMin(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseMax(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseSMax(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseAcquire(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static bool TryParseTimeout(string text, out int result)
            {
               return int.TryParse(text, out result);
            }

            internal static string ToLowerValue(string text)
            {
               return text.ToLowerInvariant();
            }

            /// <summary>
            /// Plain ordinal equality; callers pass already lowercased text, which is what makes
            /// the comparison case-insensitive.
            /// </summary>
            internal static bool EqualsOn(string left, string right)
            {
               return left == right;
            }

            internal static bool EqualsOff(string left, string right)
            {
               return left == right;
            }

            internal static string ToLowerStatus(string text)
            {
               return text.ToLowerInvariant();
            }

            /// <summary>
            /// Indexer access; index must be within 0..Length-1, which the status loop guarantees.
            /// </summary>
            internal static char GetCharAt(string text, int index)
            {
               return text[index];
            }

            internal static int GetLength(string text)
            {
               return text.Length;
            }

            internal static bool TryParseStatusTtl(string text, out int result)
            {
               return int.TryParse(text, out result);
            }
         }
      }
   }
}
