/*
 * IOException subtype with default and message constructors.
 */
using System.IO;

namespace App.Encoding
{
	public class StorageException : IOException
	{
		public StorageException() {}
		public StorageException(string message) : base(message) { }
	}
}
