/*
 * Adds typed JSON save and load on top of any IStorageManager, using fastJSON with parameters from
 * fastJSONConfigurer that each call may adjust. A default value is saved by passing null to
 * SaveString. On load, a missing or empty entry yields the default value, and an entry that cannot
 * be deserialised is passed to MoveError.
 */
using fastJSON;
using NLog;
using Sydenor.Backend.Settings;
using PeldaRia;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Storage {
	public static class StorageManagerExtension {
		private static readonly ILogger Log = SydenorLogger.GetLogger();
		/// <summary>
		/// Read once when the type is initialised, and it picks indented or compact output for
		/// every save.
		/// </summary>
		private static bool niceJson = AppConfig.StorageNiceJson;

		public static void SaveJson<T>(this IStorageManager storage, string key, T obj, Action<JSONParameters> paramsChangeAction = null) {
			// default(T) covers more than null: saving 0 as an int or false as a bool also goes to
			// SaveString with null, and later loads as the default.
			if (EqualityComparer<T>.Default.Equals(obj, default(T))) {
				storage.SaveString(key, null);
				return;
			}
			string str;
			try {
				var parameters = fastJSONConfigurer.GetParameters(paramsChangeAction);
				str = niceJson ? JSON.ToNiceJSON(obj, parameters) : JSON.ToJSON(obj, parameters);
			}
			catch (Exception e) {
				Log.Error(e, $"Error serializing {typeof(T)} key: {key}");
				return;
			}
			storage.SaveString(key, str);
		}

		public static T LoadJson<T>(this IStorageManager storage, string key, Action<JSONParameters> paramsChangeAction = null) {
			string str = storage.LoadString(key);
			if (string.IsNullOrEmpty(str)) {
				return default(T);
			}
			T obj;
			try {
				var parameters = fastJSONConfigurer.GetParameters(paramsChangeAction);
				obj = JSON.ToObject<T>(str, parameters);
			}
			catch (Exception e) {
				Log.Error(e, $"Error deserializing {typeof(T)} key: {key}");
				storage.MoveError(key);
				return default(T);
			}
			return obj;
		}
	}
}
