/*
 * Collects formatted lines per tag in memory and writes them to files on a background thread.
 * Write finds or creates the TextBuffer for the lowercased tag under the dispatcher lock, then
 * queues the line under that buffer's own lock. Every 500 ms the thread started by Start2 copies
 * the buffer list, takes each buffer's pending text and appends it to the file named by the
 * buffer; text that fails to write goes back in front of newer lines. Stop uses the thread that
 * Start2 stores, so Start2 must run first.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;

namespace Ape.Web
{
	internal partial class BufferDispatcher
	{
		/// <summary>
		/// Being static, this event is shared by every dispatcher, and each output loop exits at
		/// its next wait once it is signalled.
		/// </summary>
		static readonly ManualResetEvent m_stop = new ManualResetEvent(false);

		readonly Object m_synch = new Object();
		/// <summary>
		/// Keys are lowercased, so "Access" and "access" share one buffer, and that buffer's Name
		/// keeps the casing of the first Write.
		/// </summary>
		readonly Dictionary<string, TextBuffer> m_tracers = new Dictionary<string, TextBuffer>();
		Thread m_thread;

		public String Tag { get; set; }

		/// <summary>
		/// Discards the buffers together with any text the output thread has not yet taken.
		/// </summary>
		public void Flush() { lock (m_synch) m_tracers.Clear(); }
		public void Start2()
		{
			m_thread = new Thread(new ParameterizedThreadStart(OutputThread));
			m_thread.Start(m_tracers);
		}
		
		public static void Warmup() { }

		/// <summary>
		/// Appends each buffer's pending text to the file its tag names, twice a second; text that
		/// cannot be written goes back to the front of its buffer.
		/// </summary>
		void OutputThread(object tracers)
		{
			Dictionary<string, TextBuffer> buffers = (Dictionary<string, TextBuffer>)tracers;
			while (!m_stop.WaitOne(500))
			{
				List<TextBuffer> list;
				// Copying the values under the lock lets Write add buffers while files are being
				// written.
				lock (m_synch) list = new List<TextBuffer>(buffers.Values);
				foreach (TextBuffer buffer in list)
				{
					// TakePending leaves an empty builder behind, so lines queued during the write
					// collect there, and failed text reinserted by Append2 lands ahead of them,
					// which keeps the original order.
					StringBuilder pending = buffer.TakePending();
					if (pending.Length > 0 && !Http.ServerTools.AppendToFile(buffer.Name, pending)) buffer.Append2(pending);
				}
			}
		}
		public void Stop()
		{
			m_thread.Abort();
		}

		public void Write(string openingTag, bool limited, object LOG_LIMITED, string format, params object[] args)
		{
			TextBuffer c;
			lock (m_synch)
			{
				// Lookup and insert share one lock, so two first writes with the same tag cannot
				// create two buffers.
				if(!m_tracers.TryGetValue(openingTag.ToLowerInvariant(), out c))
				{
					c = new TextBuffer(openingTag);
					m_tracers[openingTag.ToLowerInvariant()] = c;
				}
			}
			c.QueueString(limited, LOG_LIMITED, format, args);
		}
	}

	/// <summary>
	/// Holds the pending text for one tag, and its own lock keeps queueing, taking and reinserting
	/// apart.
	/// </summary>
	class TextBuffer
	{
		readonly string m_name;
		bool m_dltd;
		int m_busyCount;
		bool m_gChanged;
		StringBuilder m_current = new StringBuilder();
		readonly object m_synch = new object();

		public TextBuffer(string name)
			{ m_name = name; }

		public string Name { get { return m_name; } }
		public bool IsClosed { get { return m_gChanged; } }

		public StringBuilder TakePending()
		{
			StringBuilder ret;
			lock (m_synch)
			{
				ret = m_current;
				m_current = new StringBuilder();
			}
			return ret;
		}

		public void Append2(StringBuilder sbLocal)
		{
			lock (m_synch)
			{
				m_current.Insert(0, sbLocal);
				m_busyCount++;
			}
		}

		/// <summary>
		/// Queues one formatted line.
		/// </summary>
		public void QueueString(bool limited, object LOG_LIMITED, string format, object[] args)
		{
			lock (m_synch)
			{
				m_current.AppendFormat(format, args).AppendLine();
			}
		}

		public void Reset()
		{
			lock (m_synch)
			{
				m_busyCount = 0;
				m_dltd = false;
				m_gChanged = false;
			}
		}
	}
}
