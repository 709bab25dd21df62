/*
 * String storage by key under Dir, with deletes, subkey listing and new keys.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Storage
{
    public interface IStorageManager
    {
        string Dir { get; }

        string LoadString(string key);
        void SaveString(string key, string str);
        void MoveError(string key);
        void Delete(string key);
        void DeleteAll(string key);

        /// <summary>
        /// The formatter maps a candidate integer to a key; the integer picked is returned.
        /// </summary>
        int FindNewKey(Func<int, string> format);
        
        IEnumerable<string> GetSubKeys(string key, bool searchLeaves = true);
    }
}
