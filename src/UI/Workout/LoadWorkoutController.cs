/*
 * Opens a file browser limited to workout files and passes the chosen file's name and full text to
 * WorkoutFileLoadedAction. The browser is instantiated and its static filters, exclusions and
 * quick links are configured only on the first open. Later opens rebind the callback and show the
 * same instance.
 */
using System;
using System.IO;
using UnityEngine;
using SimpleFileBrowser;

namespace Sydenor.UI.Workout
{
    public class LoadWorkoutController : MonoBehaviour
    {
        private FileBrowser browser;
    
        /// <summary>
        /// Receives the file name without its directory, then the file's text.
        /// </summary>
        public Action<string, string> WorkoutFileLoadedAction { get; set; }
    
        /// <summary>
        /// True only while the picker is shown; the hidden instance is kept and reused by the
        /// next OpenFilePicker.
        /// </summary>
        public bool IsFilePickerOpen => browser != null && browser.gameObject.activeSelf;
    
        public void OpenFilePicker()
        {
            if (browser == null)
            {
                browser = Instantiate(Resources.Load<FileBrowser>("SimpleFileBrowserCanvas"));
            
                browser.SetCallback(Load);

                var workoutsFilter = new FileBrowser.Filter("Workouts", ".mrc", ".erg");

                FileBrowser.SetFilters(true, workoutsFilter);
                FileBrowser.SetDefaultFilter(workoutsFilter);

                FileBrowser.SetExcludedExtensions(".lnk", ".tmp", ".zip", ".rar", ".exe");

                FileBrowser.AddQuickLink("User", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
                FileBrowser.AddQuickLink("Sydenor", Application.dataPath);
            }
            else
            {
                // The callback is bound again on every open, so Load is the handler each time.
                browser.SetCallback(Load);
            }

            browser.Show();
        }
        
        public void Load(string path)
        {
            // "System.IO.File.ReadAllText" throws possible "OutOfMemoryException" so limit the file size to avoid that
            if (new FileInfo(path).Length > 10 * 1024 * 1024)
            {
                return;
            }
            
            var source = File.ReadAllText(path);
            // For example, a path ending in "plans/ramp.erg" yields "ramp.erg".
            var filename = Path.GetFileName(path);
            
            WorkoutFileLoadedAction?.Invoke(filename, source);
        }

        public void CloseFilePicker()
        {
            // The browser exists only after OpenFilePicker has run at least once.
            browser.Hide();
        }
    }
}
