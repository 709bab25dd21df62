/*
 * Presents an IKeyValueStorage as a tree of slash-separated keys. Each parent path P has an index
 * entry "P_items" that holds its direct child names separated by spaces. SaveString adds missing
 * names to every ancestor's index, Delete removes a name from its parent's index, and GetSubKeys
 * walks these indexes. Every storage access runs under one static lock, and each write is followed
 * by Save on the underlying store.
 */
using JetBrains.Annotations;
using NLog;
using PeldaRia;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage.KeyValueStorage;
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Storage
{
	public class KeyValueStorageManager : IStorageManager
	{
		private IKeyValueStorage keyStorage;
		/// <summary>
		/// The lock is static, so it is shared by all instances. Monitor locks are re-entrant,
		/// which lets DeleteAll, MoveError and GetSubKeys call back into locked methods.
		/// </summary>
		private static object keyLockObject = new object();

		public KeyValueStorageManager(IKeyValueStorage keyValueStorage = null) {
			if (keyValueStorage == null) {
				keyStorage = Caliburn.Micro.IoC.Get<IKeyValueStorage>();
			} else {
				keyStorage = keyValueStorage;
			}
		}

		public string Dir
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Example: Delete("a/b/c") reads "a/b_items", removes "c" from it, and either rewrites the
		/// index or deletes it when no names are left. It then removes "a/b/c" and "a/b/c_items".
		/// The entry for "b" in "a_items" is left as it is.
		/// </summary>
		public void Delete(String key)
		{
			lock (keyLockObject)
			{
				string[] keyArray = key.Split('/');

				if (keyArray.Length > 1)
				{
					string baseKey = string.Join("/", keyArray, 0, keyArray.Length - 1);
					List<string> siblingNames = new List<string>(GetSubKeys(baseKey, false));
					siblingNames.Remove(keyArray[keyArray.Length - 1]);
					if (siblingNames.Count > 0)
						keyStorage.SetString(baseKey + "_items", String.Join(" ", siblingNames));
					else
						keyStorage.DeleteKey(baseKey + "_items");
				}

				keyStorage.DeleteKey(key);
				keyStorage.DeleteKey(key + "_items");
				keyStorage.Save();
			}
		}

		public void DeleteAll(string key)
		{
			lock(keyLockObject) {
				// The names are copied to an array first, because the recursive deletes rewrite
				// the indexes being listed.
				string[] subkeys = GetSubKeys(key).ToArray();
				foreach (string subkey in subkeys)
				{
					DeleteAll(key + "/" + subkey);
				}
				Delete(key);
			}
		}

		/// <summary>
		/// Tries ids 1, 2, 3 and so on, and returns the first whose formatted key is absent. For
		/// example, with "users/1" and "users/2" present, the result is 3. The key is not reserved.
		/// </summary>
		public int FindNewKey(Func<int, string> format)
		{
			lock(keyLockObject) {
				int id = 0;
				string key = null;
				do {
					id++;
					key = format.Invoke(id);
				} while (keyStorage.HasKey(key));
				return id;
			}
		}

		/// <summary>
		/// Child names are split on spaces, so a name must not contain a space. A key with no index
		/// yields an empty array. With searchLeaves set, the bare names of deeper descendants are
		/// appended after the direct children.
		/// </summary>
		public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
		{
			lock(keyLockObject) {
				if(keyStorage.HasKey(key + "_items")) {
					string[] childNames = keyStorage.GetString(key + "_items").Split(' ');
					List<string> subKeys = new List<string>(childNames);
					if (searchLeaves)
					{
						foreach (string k in childNames)
						{
							subKeys.AddRange(GetSubKeys(key + "/" + k, searchLeaves));
						}
					}
					return subKeys;
				}
				return new string[0];
			}
		}

		public string LoadString(String key)
		{
			lock (keyLockObject)
			{
				if (keyStorage.HasKey(key))
				{
					return keyStorage.GetString(key);
				}
				return null;
			}
		}

		public void MoveError(String key)
		{
			Delete(key);
		}

		/// <summary>
		/// Walks from the deepest parent up. For "a/b/c", it adds "c" to "a/b_items" and then "b"
		/// to "a_items", writing an index only when the name is missing, so no name is listed
		/// twice. A single-segment key touches no index.
		/// </summary>
		public void SaveString(String key, String str)
		{
			lock (keyLockObject)
			{
				string[] keyArray = key.Split('/');

				for (int i = keyArray.Length - 1; i > 0; i--)
				{
					string baseKey = string.Join("/", keyArray, 0, i);
					List<string> childNames = new List<string>(GetSubKeys(baseKey, false));
					if (!childNames.Contains(keyArray[i]))
					{
						childNames.Add(keyArray[i]);
						keyStorage.SetString(baseKey + "_items", String.Join(" ", childNames));
					}
				}

				keyStorage.SetString(key, str);
				keyStorage.Save();
			}
		}

	}
}
