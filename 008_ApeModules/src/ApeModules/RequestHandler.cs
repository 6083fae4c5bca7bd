/*
 * Per-scope policy of the request-rate blocker. It holds the DOS* settings in boxed values and, on
 * each request, counts the client's hits in a page window and a site window, blocking the client
 * when either count is exceeded. Client state lives in the shared ClientTable and is locked per
 * record while being read and changed. A new block is logged, appended to the log file and passed
 * to the configured command, then answered with 403. Later requests inside the blocking period are
 * refused without being counted.
 */
using System;
using System.Collections.Generic;
using Core;
using Http;

namespace ApeModules
{
	internal sealed class RequestHandler: LoggerBase, IPolicy
	{
		/// <summary>
		/// The parent must be a RequestHandler. Its whitelist entries are appended after this
		/// scope's own, and each boxed setting is copied through CopyFrom.
		/// </summary>
		public void Attach(Core.IPolicy parent)
		{
			RequestHandler other = (RequestHandler)parent;
			events.AddRange(other.events);
			hitCount.CopyFrom(other.hitCount);
			byteCount.CopyFrom(other.byteCount);
			meanRate.CopyFrom(other.meanRate);
			peakRate.CopyFrom(other.peakRate);
			rollingRate.CopyFrom(other.rollingRate);
			bufferLimit.CopyFrom(other.bufferLimit);
			enabled.CopyFrom(other.enabled);
			label.CopyFrom(other.label);
		}

		public string Describe(bool html)
		{
			// The whitelist appears only as its number of entries. In HTML mode the text is
			// encoded before line breaks become tags.
			string text = string.Format("DOSPageCount {0}\nDOSSiteCount {1}\nDOSPageInterval {2}\nDOSSiteInterval {3}\nDOSBlockingPeriod {4}\nDOSHashTableSize {5}\nDOSCloseSocket {6}\nDOSWhitelist {7}\nDOSSystemCommand {8}\n",
				HitCount, ByteCount, MeanRate, PeakRate, RollingRate, BufferLimit, Enabled ? "On" : "Off", events.Count, Label);
			return html ? System.Web.HttpUtility.HtmlEncode(text).Replace("\n", "<br/>") : text;
		}

		/// <summary>
		/// Counts the client's hits on the page (DOSPageCount in DOSPageInterval) and on the site
		/// (DOSSiteCount in DOSSiteInterval); over either it is blocked: refused with 403 while it
		/// keeps asking within DOSBlockingPeriod. Works only with all five set; whitelisted
		/// clients pass.
		/// </summary>
		public Core.Verdict Evaluate(Core.IRequestContext context)
		{
			// Nothing is counted unless both counts, both intervals and the blocking period are
			// all set.
			if (!HasAllStatistics()) return Verdict.Continue;
			string address = context.Request.UserHostAddress;
			foreach (IPatternMatcher matcher in events)
				if (matcher.Matches(address)) return Verdict.Continue;
			long key = ServerTools.IpToNumber(address);
			DateTime now = DateTime.Now;
			ClientRecord record;
			if (!ClientTable.TryGetRecord(key, out record))
			{
				record = new ClientRecord(now);
				ClientTable.StoreRecord(key, record);
			}
			lock (record)
			{
				// The period restarts on every refused request. With RollingRate 10, a client
				// blocked at t=0 that asks again at t=5 stays blocked until t=15, and only then is
				// counted afresh.
				if (record.Blocked && (now - record.LastSeen).TotalSeconds < RollingRate)
				{
					record.LastSeen = now;
					return Refuse(context);
				}
				record.Blocked = false;
				record.LastSeen = now;
				// The non-short-circuit & makes both the page window and the site window count
				// every request, even when the first is already over.
				if (!Hit(record, context.Request.Path, now, MeanRate, HitCount) & !Hit(record, string.Empty, now, PeakRate, ByteCount)) return Verdict.Continue;
				record.Blocked = true;
			}
			// Runs after the record lock is released, so file writing and the command do not hold
			// it.
			Block(context, address);
			return Refuse(context);
		}

		/// <summary>
		/// One more hit in the window of the key (a page, or "" for the site); true when over the count.
		/// </summary>
		private static bool Hit(ClientRecord record, string key, DateTime now, double interval, long count)
		{
			IntervalRecord window;
			// A window restarts once it is strictly older than the interval. With interval 1 and
			// count 2, hits at 0, 0.3 and 0.6 give counts 1, 2 and 3, so the third is over the
			// limit; a hit at 1.5 starts a new window at 1.
			if (!record.Pages.TryGetValue(key, out window) || (now - window.WindowStart).TotalSeconds > interval)
			{
				window = new IntervalRecord { WindowStart = now };
				record.Pages[key] = window;
			}
			return ++window.Count > count;
		}

		/// <summary>
		/// A newly blocked client: logged, written to DOSLogDir's mod_evasive.log and handed to DOSSystemCommand.
		/// </summary>
		private void Block(IRequestContext context, string address)
		{
			context.Log(Talvotra.Ape.ELogLevel.warn, this, "client {0} blocked for {1} s", address, RollingRate);
			try
			{
				// An empty log folder skips the file write; the file name is fixed and joined to
				// the folder.
				if (!string.IsNullOrEmpty(EvasiveModule.ModuleTag))
					System.IO.File.AppendAllText(System.IO.Path.Combine(EvasiveModule.ModuleTag, EvasiveModule.LogFileName),
						string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} blocked {2}\n", DateTime.Now, address, context.Request.RawUrl));
				if (!string.IsNullOrEmpty(Label)) ServerTools.RunCommandOutput(Label.Replace("%s", address));
			}
			catch (Exception e)
			{
				context.Log(Talvotra.Ape.ELogLevel.error, this, "{0}", e.Message);
			}
		}

		private Verdict Refuse(IRequestContext context)
		{
			context.EndWithError(403, "");
			// When DOSCloseSocket is on, the connection is closed after the 403 is written.
			if (Enabled) context.Response.Close();
			return Verdict.Done;
		}

		private const int DefaultBufferLimit = 1024;
		private readonly List<IPatternMatcher> events = new List<IPatternMatcher>();
		
		private readonly LongBox hitCount = new LongBox();
		
		private readonly LongBox byteCount = new LongBox();
		
		private readonly DoubleBox meanRate = new DoubleBox();
		
		private readonly DoubleBox peakRate = new DoubleBox();
		
		private readonly DoubleBox rollingRate = new DoubleBox();
		
		/// <summary>
		/// Defaults: a table size of 1024, closing off and no command. The counts and intervals
		/// start unset, which disables checking.
		/// </summary>
		private readonly IntBox bufferLimit = new IntBox(1024);
		
		private readonly BoolBox enabled = new BoolBox(false);
		
		private readonly StringBox label = new StringBox(string.Empty);

		
		public List<IPatternMatcher> Events { get
		{
			return events;
		} }
		
		public long HitCount { get
		{
			return hitCount.Value;
		}
		 set
		{
			hitCount.Value = value;
		}
		 }
		
		public long ByteCount { get
		{
			return byteCount.Value;
		}
		 set
		{
			byteCount.Value = value;
		}
		 }
		
		public double MeanRate { get
		{
			return meanRate.Value;
		}
		 set
		{
			meanRate.Value = value;
		}
		 }
		
		public double PeakRate { get
		{
			return peakRate.Value;
		}
		 set
		{
			peakRate.Value = value;
		}
		 }
		
		public double RollingRate { get
		{
			return rollingRate.Value;
		}
		 set
		{
			rollingRate.Value = value;
		}
		 }
		
		public bool Enabled { get
		{
			return enabled.Value;
		}
		 set
		{
			enabled.Value = value;
		}
		 }
		
		public int BufferLimit { get
		{
			return bufferLimit.Value;
		}
		 set
		{
			bufferLimit.Value = value;
		}
		 }
		
		public string Label { get
		{
			return label.Value;
		}
		 set
		{
			label.Value = value;
		}
		 }
		
		public override string ToString() => EvasiveModule.DefaultModuleName;

        /// <summary>
        /// Table size, close flag and command are not required; only these five values gate
        /// checking.
        /// </summary>
        private bool HasAllStatistics()
		{
			return rollingRate.IsSet && byteCount.IsSet && peakRate.IsSet
				&& hitCount.IsSet && meanRate.IsSet;
		}
	}
}
