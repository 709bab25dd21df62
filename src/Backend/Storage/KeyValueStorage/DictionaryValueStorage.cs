/*
 * In-memory string key-value store that can be backed by a JSON file. The constructor loads the
 * file when it exists. Set and delete change only the dictionary, and Save writes the whole
 * dictionary back to the file.
 */
using fastJSON;
using NLog;
using PeldaRia.Logging;
using System.Collections.Generic;
using System.IO;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
	public class DictionaryValueStorage : IKeyValueStorage
	{
		protected Dictionary<string, string> keyValues = new Dictionary<string, string>();
		private string filePath;

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		public DictionaryValueStorage(string filePath = null)
		{
			this.filePath = filePath;
			// With no path, or no file at that path, the store starts empty. A read or parse
			// failure is logged, and the empty dictionary is kept.
			if (string.IsNullOrEmpty(filePath)==false && File.Exists(filePath))
			{
				try
				{
					var json = File.ReadAllText(filePath);
					keyValues = JSON.ToObject<Dictionary<string, string>>(json);
				}
				catch (System.Exception e)
				{
					Log.Warn(e, "cannot read user setting data from keyvalue json file");
				}
			}
		}

		public void DeleteKey(string key)
		{
			if (keyValues.ContainsKey(key))
			{
				keyValues.Remove(key);
			}
		}

		/// <summary>
		/// A missing key yields null rather than an exception.
		/// </summary>
		public string GetString(string key)
		{
			if (keyValues.ContainsKey(key))
			{
				return keyValues[key];
			}
			return null;
		}

		public bool HasKey(string key)
		{
			return keyValues.ContainsKey(key); 
		}

		/// <summary>
		/// Without a path, Save does nothing and the data lives only in memory. With a path, the
		/// file is rewritten whole on each call.
		/// </summary>
		public virtual void Save()
		{
			if (string.IsNullOrEmpty(filePath) == false)
			{
				var json = JSON.ToJSON(keyValues);
				File.WriteAllText(filePath, json);
			}
		}

		public void SetString(string key, string value)
		{
			// The indexer adds a new key or overwrites an existing value.
			keyValues[key] = value;
		}
	}
}
