/*
 * Write-only output filter stream for debug sessions. It passes every written block to
 * WriteInjected and forwards flushing and closing to the inner stream. ScriptInjection holds a
 * script element that loads the debugger bootstrap, followed by a closing head tag. Reading,
 * seeking, length and position all throw NotSupportedException.
 */
using System;
using System.Text.RegularExpressions;
using Talvotra.Ape;

namespace Capture {
	internal sealed partial class DeveloperScriptStream : Core.ModuleStream {
		public DeveloperScriptStream(Core.IRequestContext context) {
			this.context = context;
		}

		/// <summary>
		/// The same name keys the resolver that DeveloperModule registers and is returned as
		/// ModuleName.
		/// </summary>
		public static string FilterKey = "developer";
		public static string ScriptInjection = "\r\n<script src=\"/_ape_embedded_/ape_debugger_bootstrap.min.js\" type=\"text/javascript\"></script>\r\n</head>";
		
		private System.IO.Stream innerStream;
		private readonly Core.IRequestContext context;

		public override void Write(byte[] buffer, int offset, int count) {
			this.WriteInjected(buffer, offset, count);
		}

		public override void SetInnerStream(System.IO.Stream stream) {
			// SetInnerStream must run before Write, Flush or Close, because all of them use the
			// inner stream. A null stream is rejected.
			if (stream == null) throw new System.ArgumentNullException("parent");
			this.innerStream = stream;
		}

		public override void Close() {
			base.Close();
			this.innerStream.Close();
		}

		#region System.IO.Stream
		public override bool CanRead {
			get {
				return false;
			}
		}

		public override bool CanSeek {
			get {
				return false;
			}
		}

		public override bool CanWrite {
			get {
				return true;
			}
		}

		public override void Flush() {
			this.innerStream.Flush();
		}

		public override long Length {
			get {
				throw new System.NotSupportedException();
			}
		}

		public override long Position {
			get {
				throw new System.NotSupportedException();
			}
			set {
				throw new System.NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count) {
			throw new System.NotSupportedException();
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin) {
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value) {
			throw new System.NotSupportedException();
		}
		#endregion System.IO.Stream
		#region Core.ModuleStream
		public override int ModuleVersion {
			get {
				return 7;
			}
		}

		public override string ModuleName {
			get {
				return FilterKey;
			}
		}
		#endregion Core.ModuleStream
	}
}
