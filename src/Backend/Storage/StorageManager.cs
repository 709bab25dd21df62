/*
 * Stores each key as a text file at Dir/key.json, so the slash-separated parts of a key become
 * subfolders. SaveString writes the text followed by a newline and a 32-character hash. LoadString
 * splits that hash off, checks it unless AppConfig.StorageNoCheckHash is set, and passes files
 * that have no hash or a wrong one to MoveError. Each file access is serialised through a lock
 * object chosen by the lower-cased path. Subclasses choose the base directory by overriding
 * InitDir.
 */
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia;
using PeldaRia.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sydenor.Backend.User;
using PeldaRia.Utils;

namespace Sydenor.Backend.Storage
{
	[UsedImplicitly]
	public class StorageManager : IStorageManager
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		private const string fileExt = ".json";
		private const char HashSep = '\n';
		/// <summary>
		/// Read once at construction, so later changes to the setting do not affect an existing
		/// instance.
		/// </summary>
		private readonly bool noCheckHash;
		protected string dir;
		private readonly ConcurrentDictionary<string, object> pathLocks = new ConcurrentDictionary<string, object>();

		/// <summary>
		/// InitDir runs before CheckDir, so the directory an override sets is the one validated. A
		/// blank directory throws InvalidOperationException.
		/// </summary>
		public StorageManager () {
			InitDir();
			CheckDir();
			noCheckHash = AppConfig.StorageNoCheckHash;
		}

		public string Dir
		{
			get
			{
				return dir;
			}
		}

		public String LoadString(String key)
		{
			string path = GetFileName(key);
			try
			{
				string content = null;
				// Only the file read is locked; hash parsing and checking run outside the lock.
				lock (GetPathLock(path))
				{
					content = File.ReadAllText(path);
				}
				// An empty file is treated like a missing one.
				if(string.IsNullOrEmpty(content)) {
					return null;
				}
				string hash;
				(hash, content) = GetHash(content);
				// With checks off, the content is returned with any hash trailer already stripped,
				// and a file that has no hash loads as it is.
				if (noCheckHash) {
					return content;
				}
				if (hash == null) {
					Log.Warn("File without hash: " + path);
					MoveError(key);
					return null;
				}
				if(!SimpleHasher.CheckHashUtf8(content, hash)) {
					Log.Warn("File check failed: " + path);
					MoveError(key);
					return null;
				}
				return content;
			}
			catch (FileNotFoundException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (Exception e)
			{
				Log.Warn(e, "Error loading file: " + path);
			}
			return null;
		}

		/// <summary>
		/// Expects the text to end with '\n' followed by 32 letters or digits. A preceding '\r' is
		/// dropped too, so a Windows newline is handled. Example: 40 characters of content plus
		/// "\r\n" plus the hash gives length 74; the '\n' sits at index 41 and the '\r' at 40, so
		/// hashLength grows to 34 and the first 40 characters are kept.
		/// </summary>
		static (string hash, string str) GetHash(string str) {
			int hashLength = 33;
			if (str == null || str.Length < hashLength) {
				return (null, str);
			}
			if (str[str.Length - hashLength] != HashSep) {
				return (null, str);
			}
			string hash = str.Substring(str.Length - 32, 32);
			if (hash.Any(c => !char.IsLetterOrDigit(c))) {
				return (null, str);
			}
			// The length guard keeps the index from going below zero when the text is exactly 33
			// characters long.
			if (str.Length > hashLength && str[str.Length - hashLength - 1] == '\r') {
				hashLength++;
			}
			str = str.Substring(0, str.Length - hashLength);
			return (hash, str);
		}

		public void SaveString(String key, String str)
		{
			// A null or empty value deletes the file, so an empty file is never written by this
			// method.
			if (string.IsNullOrEmpty(str)) {
				Delete(key);
				return;
			}
			string path = GetFileName(key);
			try {
				FilesystemUtils.EnsureDirsForFile(path);
				string hash = SimpleHasher.HashUtf8(str);
				lock (GetPathLock(path)) {
					// Both writes run under the path lock, so a LoadString in this process never
					// sees the text without its hash.
					File.WriteAllText(path, str);
					File.AppendAllText(path, Environment.NewLine + hash);
				}
			}
			catch (Exception e) {
				Log.Warn(e, "Error saving file: " + path);
			}
		}

		public void Delete(String key)
		{
			string path = GetFileName(key);
			try
			{
				lock (GetPathLock(path))
				{
					// File.Delete does not throw for a missing file, so deleting an absent key is
					// silent.
					File.Delete(path);
				}
			}
			catch (Exception e)
			{
				Log.Warn(e, "Error deleting file: " + path);
			}
		}

		public void DeleteAll(string key) {
			// Hands the folder Dir/key to FileUtils.DeleteDirectory; the file Dir/key.json lies
			// beside that folder, not inside it.
			FileUtils.DeleteDirectory(GetDirName(key), true);
		}

		public void MoveError(String key)
		{
			string path = GetFileName(key);
			lock (GetPathLock(path))
			{
				FilesystemUtils.MoveErrorFileToBak(path);
			}
		}

		/// <summary>
		/// With searchLeaves set, it lists the files in Dir/key, which are the keys with values;
		/// otherwise it lists the subfolders. The prefix and the .json extension are removed, so
		/// "Dir/users/1.json" yields "1". Only direct entries are returned.
		/// </summary>
		public IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true)
		{
			var dir = GetDirName(key);
			try {

				var prefix = dir + Path.DirectorySeparatorChar;
				var files = searchLeaves ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir);
				return files.Select(f => {
					f = StringUtils.RemoveLeft(f, prefix);
					f = StringUtils.RemoveRight(f, fileExt);
					return f;
				});
			} catch(DirectoryNotFoundException) {
			} catch(Exception e) {
				Log.Error(e, $"GetSubKeys failed for: {key}, {searchLeaves}");
			}

			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// Checks file existence for ids 1, 2, 3 and so on, without taking any lock, and does not
		/// reserve the id it returns.
		/// </summary>
		public int FindNewKey(Func<int, string> format)
		{
			int id = 0;
			string fileName = null;
			do { 
				id++;
				fileName = GetFileName(format.Invoke(id));
			}
			while(File.Exists(fileName));
			return id;
		}

		protected virtual void InitDir()
		{
			dir = AppConfig.DataDir;
		}

		private void CheckDir()
		{
			if (string.IsNullOrWhiteSpace(dir))
			{
				throw new InvalidOperationException("dir empty");
			}
		}

		public static string CreateKey(params object[] parts)
		{
			// Example: CreateKey("routes", 5) gives "routes/5".
			return string.Join("/", parts);
		}

		public static string CreateUserKey(int id, params object[] parts)
		{
			// Example: CreateUserKey(7, "settings") gives "users/7/settings".
			return string.Join("/", (new object[] { "users", id }).Concat(parts));
		}

		public static string CreateUserKey()
		{
			return string.Join("/", "users");
		}

		public static string[] ParseKey(string key)
		{
			// Empty segments are dropped, so "a//b/" parses to "a" and "b".
			return key.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
		}

		private string GetDirName(string key)
		{
			return Path.Combine(Dir, key);
		}

		private string GetFileName(String key)
		{
			return Path.Combine(Dir, key + fileExt);
		}
		
		private object GetPathLock(string path) {
			// Lower-casing makes paths that differ only in letter case share one lock.
			path = path.ToLowerInvariant();
			return pathLocks.GetOrAdd(path, p => new object());
		}
	}
}
