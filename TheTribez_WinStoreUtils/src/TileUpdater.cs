/*
 * Manages the app's live tile and a background task registered for it. The tile methods first
 * check the platform through IsTilesPlatformAvailable. They then either build a tile from an XML
 * template or clear the tile through the application tile updater. Registering and unregistering
 * the background task both request background access and remove any task with the shared name.
 * Every method swallows exceptions, so callers never learn of a failure.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.Foundation.Metadata;
using Windows.UI.Notifications;
using System.IO;
using System.Runtime.InteropServices;

namespace TheTribez_WinStoreUtils
{
    public sealed class TileUpdater : ILiveTilesBaseClass
    {
        /// <summary>
        /// Register and unregister find tasks by this name, so renaming it leaves tasks registered
        /// under the old name untouched.
        /// </summary>
        private const string taskName = "TheTribez_TilesUpdaterTask";
        private const string taskEntryPoint = "TilesUpdater.TilesUpdateWorker";
        public static bool IsTilesPlatformAvailable()
        {
            try
            {
                // Availability is judged by whether this trigger type exists on the running
                // system, not by probing any tile API.
                return ApiInformation.IsTypePresent("Windows.ApplicationModel.Background.ToastNotificationActionTrigger");
            }  catch (Exception) { }
            return false;
        }
        public static void ClearTiles()
        {
            try
            {
                if (!IsTilesPlatformAvailable()) return;
                TileUpdateManager.CreateTileUpdaterForApplication().Clear();
            }  catch (Exception) { }
        }
        public static  void UpdateTiles(
            [In] string text1, [In] string text2)
        {
            try
            {
                if (!IsTilesPlatformAvailable()) return;
                // The template is read by relative path, and the placeholders are replaced as
                // plain text; a null text1 or text2 simply removes its placeholder.
                string xmlContent = File.ReadAllText(@"Assets\GameTitles.xml");
                xmlContent = xmlContent.Replace("[text1]", text1);
                xmlContent = xmlContent.Replace("[text2]", text2);
                XmlDocument document = new XmlDocument();
                document.LoadXml(xmlContent);
                TileNotification notification =
                    new TileNotification(document);
                TileUpdateManager.CreateTileUpdaterForApplication().Update(notification);
            }  catch (Exception) { }
        }
        /// <summary>
        /// Because this is async void, callers cannot await completion, and control returns to them
        /// at the first await.
        /// </summary>
        public static async void RegisterBackgroundTask()
        {
            try
            {
                var access = await BackgroundExecutionManager.RequestAccessAsync();
                if (access == BackgroundAccessStatus.AlwaysAllowed || access == BackgroundAccessStatus.AllowedSubjectToSystemPolicy)
                {
                    foreach (var entry in BackgroundTaskRegistration.AllTasks)
                    {
                        if (entry.Value.Name == taskName)
                        {
                            // Passing true also cancels running instances; clearing old
                            // registrations first leaves at most one task with this name after
                            // Register.
                            entry.Value.Unregister(true);
                        }
                    }
                    var builder = new BackgroundTaskBuilder();
                    builder.Name = taskName;
                    builder.TaskEntryPoint = taskEntryPoint;
                    // Fires every 15 minutes and keeps repeating because oneShot is false.
                    builder.SetTrigger(new TimeTrigger(15, false));
                    builder.Register();
                }
            }  catch (Exception) { }
        }
        public static async void UnregisterBackgroundTask()
        {
            try
            {
                var access = await BackgroundExecutionManager.RequestAccessAsync();
                if (access == BackgroundAccessStatus.AlwaysAllowed || access == BackgroundAccessStatus.AllowedSubjectToSystemPolicy)
                {
                    foreach (var entry in BackgroundTaskRegistration.AllTasks)
                    {
                        if (entry.Value.Name == taskName)
                        {
                            entry.Value.Unregister(true);
                        }
                    }
                }
            }  catch (Exception) { }
        }
    }
}
