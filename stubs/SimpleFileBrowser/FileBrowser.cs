// Stand-in for SimpleFileBrowser's FileBrowser (an in-game file picker dialog).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimpleFileBrowser
{
    /// <summary>
    /// A file picker with no one to pick a file: each Show ends as a cancel, so the dialog hides
    /// itself and the success callback is never called. Filters, excluded extensions and quick
    /// links are kept as static settings.
    /// </summary>
    public class FileBrowser : MonoBehaviour
    {
        private static readonly List<Filter> filters = new List<Filter>();
        private static readonly List<string> excludedExtensions = new List<string>();
        private static readonly Dictionary<string, string> quickLinks = new Dictionary<string, string>();
        private static bool showAllFilesFilter;
        private static Filter defaultFilter;

        private Action<string> onSuccess;

        /// <summary>
        /// A named set of file extensions offered in the picker.
        /// </summary>
        public class Filter
        {
            public readonly string name;
            public readonly HashSet<string> extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase);
            }
        }

        public static void SetFilters(bool showAllFiles, params Filter[] newFilters)
        {
            showAllFilesFilter = showAllFiles;
            filters.Clear();
            filters.AddRange(newFilters);
        }

        public static void SetDefaultFilter(Filter filter)
        {
            defaultFilter = filter;
        }

        public static void SetExcludedExtensions(params string[] extensions)
        {
            excludedExtensions.Clear();
            excludedExtensions.AddRange(extensions);
        }

        public static void AddQuickLink(string name, string path)
        {
            quickLinks[name] = path;
        }

        /// <summary>
        /// The callback that receives the path of a picked file.
        /// </summary>
        public void SetCallback(Action<string> onSuccess)
        {
            this.onSuccess = onSuccess;
        }

        /// <summary>
        /// Opens the picker, which closes at once as cancelled: nothing is picked.
        /// </summary>
        public void Show()
        {
            Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
