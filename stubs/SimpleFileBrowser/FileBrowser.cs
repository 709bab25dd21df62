// Stand-in for SimpleFileBrowser's FileBrowser (an in-game file picker dialog).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SimpleFileBrowser
{
    /// <summary>
    /// A file picker with no one to pick a file: each Show ends as a cancel, so the dialog hides
    /// itself and the success callback is never called. With no picker to show them, filters,
    /// excluded extensions and quick links are not kept.
    /// </summary>
    public class FileBrowser : MonoBehaviour
    {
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
        }

        public static void SetDefaultFilter(Filter filter)
        {
        }

        public static void SetExcludedExtensions(params string[] extensions)
        {
        }

        public static void AddQuickLink(string name, string path)
        {
        }

        /// <summary>
        /// The callback that would receive the path of a picked file; none is ever picked.
        /// </summary>
        public void SetCallback(Action<string> onSuccess)
        {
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
