/*
 * Keeps the same dictionary in Unity PlayerPrefs, serialised as JSON under the single entry
 * "data_root", instead of in a file. The constructor loads that entry, and Save writes it.
 */
using Caliburn.Micro;
using fastJSON;
using NLog;
using PeldaRia.Logging;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.Backend.Storage.KeyValueStorage
{
	public class PlayPrefsValueStorage : DictionaryValueStorage
	{
		private const string DataRootName = "data_root";

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		/// <summary>
		/// Passes no file path, so the base constructor loads nothing and the base Save is never
		/// used.
		/// </summary>
		public PlayPrefsValueStorage() : base()
		{
			if (PlayerPrefs.HasKey(DataRootName))
			{
				try
				{
					var json = PlayerPrefs.GetString(DataRootName);
					keyValues = JSON.ToObject<Dictionary<string, string>>(json);
				}
				catch (System.Exception e)
				{
					// An unreadable entry is logged, and the store keeps the empty dictionary
					// created by the base class.
					Log.Warn(e, "cannot read storage data from playperfs");
				}
			}
		}

		void SaveDataOnUIThread(string data)
		{
			PlayerPrefs.SetString(DataRootName, data);
			PlayerPrefs.Save();
		}

		public override void Save()
		{
			// The dictionary is serialised on the calling thread, so the snapshot reflects the
			// moment of the call. The PlayerPrefs write and flush run later on the UI thread.
			var data = JSON.ToJSON(keyValues);
			Caliburn.Micro.Execute.BeginOnUIThread(() =>
			{
				SaveDataOnUIThread(data);
			});
		}
	}
}
