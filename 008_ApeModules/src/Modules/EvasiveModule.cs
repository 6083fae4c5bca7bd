/*
 * Declares the evasive rule set, whose directive names are the lowercase constants and whose
 * __n82892fba2d6f95ba45330dec returns a new EvasiveRequestHandler on each call. AddressRecordStore
 * is a process-wide table of AddressRecord objects keyed by a long address. Every lookup, write
 * and limit change in it takes the same lock. Each AddressRecord carries a blocked flag, a
 * timestamp and per-URI UriHit counters. EvasiveRequestHandler keeps counters, rates, a capacity,
 * a blocked flag and a reason, each held in an Http box object rather than a plain field.
 */
namespace Modules {
	using System;
	using System.Collections.Generic;
	using Talvotra.Ape;
	using Talvotra.Ape.Mod;

	internal sealed class EvasiveModule : ApeModules.LoggerBase, Core.IRuleSet {
		public Core.ApeOption[] Directives {
			get {
				return this.directives;
			}
		}

		public string Identifier {
			get {
				return EvasiveModule.ModuleId;
			}
		}

		public string SourceFile {
			get {
				return "modules/mod_evasive.c";
			}
		}

		public Core.CachePolicyFlags Order {
			get {
				return Core.CachePolicyFlags.Normal;
			}
		}

		public static string SharedValue {
			get {
				return EvasiveModule.sharedValue;
			}
		}

		internal const string DosHashTableSize = "doshashtablesize";
		internal const string DosPageCount = "dospagecount";
		internal const string DosSiteCount = "dossitecount";
		internal const string DosPageInterval = "dospageinterval";
		internal const string DosSiteInterval = "dossiteinterval";
		internal const string DosBlockingPeriod = "dosblockingperiod";
		internal const string DosWhitelist = "doswhitelist";
		internal const string DosLogDir = "doslogdir";
		internal const string DosCloseSocket = "dosclosesocket";
		internal const string DosEmailNotify = "dosemailnotify";
		internal const string DosSystemCommand = "dossystemcommand";
		internal static readonly string ModuleId = "evasive_module";
		internal static readonly string StatusName = "mod_evasive_status";
		internal static readonly string LogFileName = "mod_evasive.log";
		private static string sharedValue;
		readonly Core.ApeOption[] directives;

		public Core.IPolicy __n82892fba2d6f95ba45330dec(Core.IUrlContext info) {
			return new EvasiveRequestHandler();
		}

		public override string ToString() {
			return EvasiveModule.ModuleId;
		}
	}

	internal static class AddressRecordStore {
		/// <summary>
		/// Shrinking the limit below the current record count empties the whole table rather than
		/// trimming it. With 500 records, SetLimit(100) leaves none, while SetLimit(600) keeps all
		/// 500. Raising the limit, or keeping it the same, removes nothing.
		/// </summary>
		internal static void SetLimit(int newLimit) {
			lock (AddressRecordStore.syncRoot) {
				if (newLimit < AddressRecordStore.records.Count) {
					AddressRecordStore.records.Clear();
				}

				AddressRecordStore.limit = newLimit;
			}
		}

		/// <summary>
		/// AddressRecord is a class, so the caller gets the stored instance itself, and changes
		/// made through it are seen by later lookups of the same address.
		/// </summary>
		internal static bool TryGetRecord(long address, out AddressRecord record) {
			bool found;
			lock (AddressRecordStore.syncRoot) {
				found = AddressRecordStore.records.TryGetValue(address, out record);
			}

			return found;
		}

		/// <summary>
		/// An existing entry for the same address is overwritten rather than rejected.
		/// </summary>
		internal static void SetRecord(long address, AddressRecord record) {
			lock (AddressRecordStore.syncRoot) {
				AddressRecordStore.records[address] = record;
			}
		}
		static Dictionary<long, AddressRecord> records = new Dictionary<long, AddressRecord>();
		static readonly object syncRoot = new object();
		static int limit;
	}

	internal sealed class AddressRecord {
		public bool IsBlocked;
		public DateTime Timestamp;
		/// <summary>
		/// Keyed by URI text. Each UriHit keeps the time of the last hit and the hit count for that
		/// URI.
		/// </summary>
		public Dictionary<string, UriHit> HitsByUri = new Dictionary<string, UriHit>();

		public AddressRecord(DateTime timestamp) {
			this.Timestamp = timestamp;
		}
	}

	internal sealed class UriHit {
		public DateTime LastHit;
		public long HitCount;
	}

	internal sealed class EvasiveRequestHandler : ApeModules.LoggerBase, Core.IPolicy {
		/// <summary>
		/// The getter returns the live list, so callers add matchers to it directly.
		/// </summary>
		public List<Http.IPatternMatcher> Events {
			get {
				return this.events;
			}
		}

		public long TotalHits {
			get {
				return this.totalHits.efp;
			}

			set {
				this.totalHits.Value = value;
			}
		}

		public long WindowHits {
			get {
				return this.windowHits.efp;
			}

			set {
				this.windowHits.Value = value;
			}
		}

		public double AverageRate {
			get {
				return this.averageRate.efo;
			}

			set {
				this.averageRate.efo = value;
			}
		}

		public double PeakRate {
			get {
				return this.peakRate.efo;
			}

			set {
				this.peakRate.efo = value;
			}
		}

		public double BurstRate {
			get {
				return this.burstRate.efo;
			}

			set {
				this.burstRate.efo = value;
			}
		}

		public bool IsBlocked {
			get {
				return this.blocked.efm;
			}

			set {
				this.blocked.Value = value;
			}
		}

		public int Capacity {
			get {
				return this.capacity.efl;
			}

			set {
				this.capacity.efl = value;
			}
		}

		public string Reason {
			get {
				return this.reason.efk;
			}

			set {
				this.reason.efk = value;
			}
		}

		public override string ToString() {
			return EvasiveModule.ModuleId;
		}

		/// <summary>
		/// Returns true only when all five numeric boxes report efi; capacity, blocked and reason
		/// are not part of the check.
		/// </summary>
		private bool HasAllValues() {
			return this.burstRate.efi && this.windowHits.efi && this.peakRate.efi && this.totalHits.efi && this.averageRate.efi;
		}
		readonly List<Http.IPatternMatcher> events = new List<Http.IPatternMatcher>();
		readonly Http.LongBox totalHits = new Http.LongBox();
		readonly Http.LongBox windowHits = new Http.LongBox();
		readonly Http.DoubleBox averageRate = new Http.DoubleBox();
		readonly Http.DoubleBox peakRate = new Http.DoubleBox();
		readonly Http.DoubleBox burstRate = new Http.DoubleBox();
		/// <summary>
		/// Starts at 1024, the same number as DefaultCapacity. The blocked flag starts false and
		/// the reason starts empty.
		/// </summary>
		readonly Http.IntBox capacity = new Http.IntBox(1024);
		readonly Http.BoolBox blocked = new Http.BoolBox(false);
		readonly Http.StringBox reason = new Http.StringBox(string.Empty);
		private const int DefaultCapacity = 1024;
	}
}
