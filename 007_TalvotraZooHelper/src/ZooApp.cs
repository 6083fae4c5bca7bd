/*
 * Holds one app's settings: its name, engine, comma-separated paths, site location and a list of
 * environment variables that most methods read or rewrite. Variable lookups match names ignoring
 * case. Changes either edit a matching entry in place or append a new entry through AddEnv, which
 * replaces the Envs array instead of growing it. UpdateEnvsWithEngineEnvs merges the engine's
 * variables beneath the app's own, and the console URL helpers keep a random key behind a fixed
 * prefix in one variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Web.Administration;

namespace Talvotra.Zoo.Helper
{
	[Serializable]
	public class ZooApp : ICloneable
	{
		public const string CONSOLE_URL_ENV_NAME = "CONSOLE_URL";
		public const string CONSOLE_URL_PREFIX = "_auto_console_";
		public const string IDE_ENV_NAME = "IDE";
		public string Name;
		public string EngineName;
		public ZooEngine Engine;
		public string[] Paths;
		public ZooEnv[] Envs = new ZooEnv[0];
		public bool isLocallyStored = true;

		/// <summary>
		/// Every element must implement ICloneable or the cast throws; strings qualify.
		/// </summary>
		private T[] CloneArray<T>(IList<T> a)
		{
			var res = new T[a.Count];
			for (int t = 0; t < a.Count; ++t)
				res[t] = (T)(((ICloneable)a[t]).Clone());
			return res;
		}

		/// <summary>
		/// Engine is not copied, so the clone has a null Engine until one is set; Envs must be
		/// non-null here, while Paths may be null.
		/// </summary>
		public object Clone()
		{
			var cl = new ZooApp();
			cl.Name = Name;
			cl.EngineName = EngineName;
			cl.Envs = CloneArray<ZooEnv>(Envs);
			cl.Paths = Paths != null ? CloneArray<string>(Paths) : null;
			cl.siteName = siteName;
			cl.virtualPath = virtualPath;
			cl.physicalPath = physicalPath;
			cl.isLocallyStored = isLocallyStored;
			return cl;
		}

		public string siteName
		{ get; set; }

		public string virtualPath
		{ get; set; }

		public string physicalPath
		{ get; set; }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Rebuilds Envs in a dictionary keyed by name: the engine's variables go in first, marked
		/// as inherited from the engine, then each app-defined variable overwrites any entry with
		/// the same name. Entries already marked inherited are dropped in favour of the engine's
		/// current ones. Keys here compare case-sensitively, unlike IndexOf. Nothing happens while
		/// Engine is null.
		/// </summary>
		public void UpdateEnvsWithEngineEnvs()
		{
			if (Engine != null)
			{
				var envDict = new Dictionary<string, ZooEnv>();

				// overwrite envs inherited from engine
                foreach (var eeenv in Engine.environmentVariables)
                {
                    envDict[eeenv.Name] = new ZooEnv(eeenv) { InheritedFrom = "engine" };
                }

				foreach (var envVar in Envs)
				{
					if (!envVar.IsInherited())
						envDict[envVar.Name] = new ZooEnv(envVar);
				}

				Envs = new ZooEnv[envDict.Values.Count];
				envDict.Values.CopyTo(Envs, 0);
			}
		}

		/// <summary>
		/// Leaves Envs untouched and returns a new array holding only the entries not marked
		/// inherited.
		/// </summary>
		public ZooEnv[] GetAppOnlyEnvs()
		{
			var envs = new List<ZooEnv>();
			foreach (ZooEnv env in Envs)
				if (!env.IsInherited())
					envs.Add(env);
			return envs.ToArray();
		}

		public void UpdateEnv(ZooEnv updatedEnv)
		{
			int index = IndexOf(updatedEnv);
			if (index >= 0)
				Envs[index] = updatedEnv;
			else
				AddEnv(updatedEnv);
		}

		public void AddEnv(ZooEnv env)
		{
			var list = new List<ZooEnv>(Envs);
			list.Add(env);
			Envs = list.ToArray();
		}

		/// <summary>
		/// Edits the entry matching origEnv's name in place, so callers holding that object see the
		/// new name and value; with no match, a new entry is appended and returned.
		/// </summary>
		public ZooEnv UpdateEnv(ZooEnv origEnv, string name, string value)
		{
			int index = IndexOf(origEnv);
			if (index >= 0)
			{
				Envs[index].Name = name;
				Envs[index].Value = value;
				return Envs[index];
			}
			else
			{
				var rv = new ZooEnv { Name = name, Value = value };
				AddEnv(rv);
				return rv;
			}
		}

		/// <summary>
		/// Does nothing when no entry has env's name.
		/// </summary>
		public void DeleteEnv(ZooEnv env)
		{
			int index = IndexOf(env);
			if (index >= 0)
			{
				var list = new List<ZooEnv>(Envs);
				list.Remove(env);
				Envs = list.ToArray();
			}
		}

		/// <summary>
		/// Returns the first position whose name equals env's name ignoring case, or -1 when none
		/// does or Envs is null; a search for "path" finds "PATH".
		/// </summary>
		private int IndexOf(ZooEnv env)
		{
			int index = -1;
			if (Envs != null)
			{
				for (int i = 0; i < Envs.Length; ++i)
					if (String.Equals(env.Name, Envs[i].Name, StringComparison.OrdinalIgnoreCase))
					{
						index = i;
						break;
					}
			}
			return index;
		}

		public string PathAsString()
		{
			if (Paths != null && Paths.Length > 0)
				return String.Join(",", Paths);
			else
				return String.Empty;
		}

		/// <summary>
		/// Splits on commas, drops empty pieces and trims the rest, so "a, b,,c" becomes ["a", "b",
		/// "c"].
		/// </summary>
		public void SetPath(string path)
		{
			Paths = path.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < Paths.Length; ++i)
				Paths[i] = Paths[i].Trim();
		}

		/// <summary>
		/// Only a CONSOLE_URL value that starts with the prefix counts; a matching name with any
		/// other value is skipped and the search goes on.
		/// </summary>
		public string GetConsoleUrl()
		{
			foreach (var e in Envs)
				if (string.Equals(CONSOLE_URL_ENV_NAME, e.Name, StringComparison.OrdinalIgnoreCase))
					if (e.Value != null && e.Value.StartsWith(CONSOLE_URL_PREFIX))
						return e.Value;
			return null;
		}

		public void SetIde(string ide)
		{
			foreach (var env in Envs)
			{
				if (string.Equals(IDE_ENV_NAME, env.Name, StringComparison.OrdinalIgnoreCase))
				{
					env.Value = ide;
					return;
				}
			}
			AddEnv(new ZooEnv { Name = IDE_ENV_NAME, Value = ide });
		}

		/// <summary>
		/// Writes the prefix plus a 12-character random key into the first CONSOLE_URL entry that
		/// already holds a prefixed value; if none does, a new entry is appended beside any
		/// unprefixed one.
		/// </summary>
		public string CreateAndSetConsoleUrl()
		{
			string autogeneratedKey = GenerateRandomAlphanumeric(12),
				url = CONSOLE_URL_PREFIX + autogeneratedKey;
			foreach (var env in Envs)
			{
				if (string.Equals(CONSOLE_URL_ENV_NAME, env.Name, StringComparison.OrdinalIgnoreCase) &&
					env.Value != null && env.Value.StartsWith(CONSOLE_URL_PREFIX))
				{
					env.Value = url;
					return url;
				}
			}
			var rv = new ZooEnv { Name = CONSOLE_URL_ENV_NAME, Value = url };
			AddEnv(rv);
			return url;
		}

		public string GetIde()
		{
			foreach (var e in Envs)
				if (string.Equals(IDE_ENV_NAME, e.Name, StringComparison.OrdinalIgnoreCase))
					return e.Value;
			return null;
		}

		/// <summary>
		/// Maps each random byte to one of the 62 allowed characters by remainder, so byte 200
		/// gives 200 % 62 = 14, the letter O.
		/// </summary>
		private string GenerateRandomAlphanumeric(int length)
		{
			const string allowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var random = new char[length];
			var bytes = new byte[length];
			using (var rng = new RNGCryptoServiceProvider())
				rng.GetBytes(bytes);
			for (int t = 0; t < random.Length; ++t)
				random[t] = allowed[bytes[t] % allowed.Length];
			return new string(random);
		}

		/// <summary>
		/// Overwrites the first entry whose name matches ignoring case, or appends a new one;
		/// SetIde follows the same steps for IDE.
		/// </summary>
		public void SetEnv(string name, string value)
		{
			foreach (var env in Envs)
			{
				if (string.Equals(name, env.Name, StringComparison.OrdinalIgnoreCase))
				{
					env.Value = value;
					return;
				}
			}
			AddEnv(new ZooEnv { Name = name, Value = value });
		}
	}
}
