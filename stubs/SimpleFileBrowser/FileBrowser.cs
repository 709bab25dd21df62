// Stand-in for SimpleFileBrowser's FileBrowser (an in-game file picker dialog).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SimpleFileBrowser
{
    /// <summary>
    /// A small file picker: Show puts a panel on the program's canvas holding a button for each
    /// file of the start folder (the first quick link, else the current folder) that passes the
    /// default filter (any filter when none is default) and is not excluded, and a Cancel button.
    /// A click on a file hides the panel and passes the file's path to the success callback;
    /// Cancel only hides it.
    /// </summary>
    public class FileBrowser : MonoBehaviour
    {
        private const float RowHeight = 40f;

        private static readonly List<Filter> filters = new List<Filter>();
        private static readonly List<string> quickLinks = new List<string>();
        private static Filter defaultFilter;
        private static string[] excludedExtensions = new string[0];

        private Action<string> onSuccess;
        private GameObject panel;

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

        /// <summary>
        /// With no default filter, a file passes any of these (or every file passes when
        /// showAllFiles is set).
        /// </summary>
        public static void SetFilters(bool showAllFiles, params Filter[] newFilters)
        {
            filters.Clear();
            filters.AddRange(newFilters);
            if (showAllFiles)
            {
                filters.Add(new Filter("All Files"));
            }
        }

        public static void SetDefaultFilter(Filter filter)
        {
            defaultFilter = filter;
        }

        public static void SetExcludedExtensions(params string[] extensions)
        {
            excludedExtensions = extensions;
        }

        public static void AddQuickLink(string name, string path)
        {
            quickLinks.Add(path);
        }

        public void SetCallback(Action<string> onSuccess)
        {
            this.onSuccess = onSuccess;
        }

        /// <summary>
        /// Opens the picker on the first active canvas, in front of what it shows.
        /// </summary>
        public void Show()
        {
            Hide();
            gameObject.SetActive(true);
            var folder = quickLinks.FirstOrDefault(Directory.Exists) ?? Directory.GetCurrentDirectory();
            var files = Directory.GetFiles(folder).Where(Passes).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();

            panel = new GameObject("FileBrowser", typeof(RectTransform));
            var rect = (RectTransform)panel.transform;
            rect.SetParent(FindObjectOfType<Canvas>()?.transform, false);
            rect.SetAsLastSibling();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            panel.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.9f);

            AddText(AddRow("Folder", 0), folder);
            for (var i = 0; i <= files.Count; i++)
            {
                var path = i < files.Count ? files[i] : null;
                var row = AddRow(path == null ? "Cancel" : Path.GetFileName(path), i + 1);
                row.AddComponent<Image>();
                row.AddComponent<Button>().onClick.AddListener(() =>
                {
                    Hide();
                    if (path != null)
                    {
                        onSuccess?.Invoke(path);
                    }
                });
                AddText(row, row.name);
            }
        }

        public void Hide()
        {
            if (panel != null)
            {
                Destroy(panel);
                panel = null;
            }
            gameObject.SetActive(false);
        }

        private static bool Passes(string file)
        {
            var extension = Path.GetExtension(file);
            if (excludedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            var offered = defaultFilter != null ? new[] { defaultFilter } : filters.ToArray();
            return offered.Length == 0 || offered.Any(f => f.extensions.Count == 0 || f.extensions.Contains(extension));
        }

        /// <summary>An object filling the given row of the panel, counted from the top.</summary>
        private GameObject AddRow(string name, int row)
        {
            var item = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)item.transform;
            rect.SetParent(panel.transform, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = Vector2.one;
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(0f, RowHeight);
            rect.anchoredPosition = new Vector2(0f, -row * RowHeight);
            return item;
        }

        private static void AddText(GameObject parent, string text)
        {
            var label = new GameObject("Text", typeof(RectTransform));
            var rect = (RectTransform)label.transform;
            rect.SetParent(parent.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            label.AddComponent<TextMeshProUGUI>().text = text;
        }
    }
}
