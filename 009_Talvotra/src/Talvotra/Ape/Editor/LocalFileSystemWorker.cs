/*
 * Carries out the file operations directly on local disk through System.IO: existence, size,
 * attributes, text reading and writing, and encoding detection. GetFileEncoding returns an
 * encoding web name or null. ReadFile and WriteFile take such a name and fall back to
 * Encoding.Default for null, so a detected name can be passed straight back in.
 */
using System;
using System.IO;
using System.Text;

namespace Talvotra.Ape.Editor
{
	/// <summary>
	/// LocalFileSystemWorker provides access to local file system
	/// </summary>
	public class LocalFileSystemWorker:IFileSystemWorker
	{
		public bool IsLocal
		{
			get
			{
				return true;
			}
		}

		public bool Exists(string filename)
		{
			return File.Exists(filename);
		}

		public string GetFileEncoding(string filename)
		{
			Encoding enc=null;
			
			try
			{
				byte[] data=new byte[5];
				FileStream fs=new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				fs.Read(data, 0, 5);
				fs.Close();

				// Only a recognized byte-order mark at the start yields a name. Files without one,
				// and any read error caught below, give null.
				if(data[0]==0xef && data[1]==0xbb && data[2]==0xbf)
					enc=Encoding.UTF8;
				else if(data[0]==0xff && data[1]==0xfe)
					enc=Encoding.Unicode;
				else if(data[0]==0 && data[1]==0 && data[2]==0xfe && data[3]==0xff)
					enc=Encoding.UTF32;
				else if(data[0]==0x2b && data[1]==0x2f && data[2]==0x76)
					enc=Encoding.UTF7;
			
				if(enc!=null)
					return enc.WebName;
			}
			catch(Exception)
			{
			}

			return null;
		}

		public long GetFileSize(string filname)
		{
			try
			{
				return(new FileInfo(filname)).Length;
			}
			catch
			{
				// Any failure, including a missing file, reports -1 instead of throwing.
				return -1;
			}
		}
		public int GetFileAttributes(string filename)
		{
			return (int)File.GetAttributes(filename);
		}


		public string ReadFile(string filename, string enc)
		{
			Encoding encoding;
			
			if(enc==null)
				encoding=Encoding.Default;
			else
				encoding=Encoding.GetEncoding(enc);

			FileStream fs=new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				using (StreamReader sr=new StreamReader(fs, encoding))
				{
					return sr.ReadToEnd();
				}
			}
			finally
			{
				if(fs!=null)
					((IDisposable)fs).Dispose();
			}
		}

		public void WriteFile(string filename, string enc, string str, bool makeHidden)
		{
			FileAttributes attributes=FileAttributes.Normal;

			// The Hidden flag is cleared first because overwriting an existing hidden file through
			// a new StreamWriter fails.
			if(File.Exists(filename))
			{
				attributes=File.GetAttributes(filename);
				if((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
				{
					attributes &= ~FileAttributes.Hidden;
					File.SetAttributes(filename, attributes);
				}
			}

			Encoding encoding;
			if(enc==null)
				encoding = Encoding.Default;
			else
				encoding = Encoding.GetEncoding(enc);

			using(StreamWriter sw = new StreamWriter(filename, false, encoding))
			{
				sw.Write(str);
				sw.Close();
			}

			// The saved attributes are reapplied with Hidden added; when makeHidden is false, a
			// previously hidden file stays unhidden.
			if(makeHidden)
			{
				attributes |= FileAttributes.Hidden;
				File.SetAttributes(filename, attributes);
			}
		}
	}
}
