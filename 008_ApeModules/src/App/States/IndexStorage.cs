/*
 * Keeps two strings as the first two lines of index.dat in the assembly's machine-wide isolated
 * store and reads them back; IsSupported returns false.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace App.States {
	internal class IndexStorage {
		private static readonly string IndexFileName = "index.dat";

		public static bool IsSupported() {
			return false;
		}

		public static void SaveIndex(string first, string second) {
			// OpenOrCreate does not truncate, so shorter new lines leave old bytes after them,
			// past the two lines the loader reads.
			using (IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForAssembly())
			using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(IndexFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, store))
			using (StreamWriter writer = new StreamWriter(stream)) {
				writer.WriteLine(first);
				writer.WriteLine(second);
			}
		}

		public static bool TryLoadIndex(out string first, out string second) {
			first = "";
			second = "";
			try {
				using (IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForAssembly())
				using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(IndexFileName, FileMode.Open, FileAccess.Read, FileShare.Read, store)) {
					if (0L == stream.Length) {
						return false;
					}
					using (StreamReader reader = new StreamReader(stream)) {
						// A missing line reads as null, so the method can return true with second
						// set to null.
						first = reader.ReadLine();
						second = reader.ReadLine();
						return true;
					}
				}
			} catch (Exception) {
				return false;
			}
		}
	}
}
