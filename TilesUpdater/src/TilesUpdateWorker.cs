/*
 * Builds a live tile from counts kept in local app settings and pushes it as a tile update, either
 * from the background task entry point or by direct call. The saved free and total counts are read
 * first. Scheduled entries whose time has passed are then added to them. The result fills
 * placeholders in an XML template. Every failure ends silently without a tile update.
 */
using System;
using System.IO;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.UI.Notifications;

namespace TilesUpdater
{
    public sealed class TilesUpdateWorker : IBackgroundTask
    {
        /// <summary>
        /// Gates all tile work on the presence of ToastNotificationActionTrigger; any exception
        /// from the metadata query counts as unavailable.
        /// </summary>
        public static bool IsTilesPlatformAvailable()
        {
            try
            {
                return Windows.Foundation.Metadata.ApiInformation.IsTypePresent("Windows.ApplicationModel.Background.ToastNotificationActionTrigger");
            }
            catch (Exception)
            {
            }
            return false;
        }

        // IBackgroundTask
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            // The deferral keeps the task alive until UpdateTiles returns, and Complete still runs
            // when it throws because the exception is caught first.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();

            try
            {
                UpdateTiles();
            }
            catch (Exception)
            {
            }
            deferral.Complete();
        }

        public static void UpdateTiles()
        {
            try
            {
                if (!IsTilesPlatformAvailable())
                {
                    return;
                }

                ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;
                // Without both counts there is nothing to show, so the current tile is left
                // unchanged.
                if (settings.Values.Count == 0 || !settings.Values.ContainsKey("freeHumans") || !settings.Values.ContainsKey("totalHumans"))
                {
                    return;
                }
                int freeHumans = (int)settings.Values["freeHumans"];
                int totalHumans = (int)settings.Values["totalHumans"];
                string textAvailable = (string)settings.Values["textAvailable"];
                string text1 = freeHumans + "/" + totalHumans;

                if (settings.Containers.ContainsKey("TilesDate"))
                {
                    var dates = settings.Containers["TilesDate"];
                    // The three arrays are parallel, index i describing one scheduled entry; any
                    // length mismatch below aborts the update.
                    DateTimeOffset[] timesOnHumans = (DateTimeOffset[])dates.Values["timesOnHumans"];
                    int[] countOnHumans = (int[])dates.Values["countOnHumans"];
                    int[] newcountOnHumans = (int[])dates.Values["newcountOnHumans"];

                    if (timesOnHumans.Length != countOnHumans.Length || timesOnHumans.Length != newcountOnHumans.Length)
                    {
                        return;
                    }

                    DateTimeOffset nowDate = DateTimeOffset.Now;
                    // Entries are applied in array order and the loop stops at the first future
                    // one, so later entries are skipped even if due. Example: free 4, total 10,
                    // two past entries with counts 1 and 2 and new counts 0 and 1 give free 8,
                    // total 11, text "8/11".
                    for (int i = 0; i < timesOnHumans.Length; i++)
                    {
                        if (timesOnHumans[i] >= nowDate)
                        {
                            break;
                        }
                        // The count is added whatever its sign, while new counts only count when
                        // positive.
                        freeHumans += countOnHumans[i];

                        // Each due entry that adds villagers raises both the free and the total
                        // counts.
                        if (newcountOnHumans[i] > 0)
                        {
                            freeHumans += newcountOnHumans[i];
                            totalHumans += newcountOnHumans[i];
                        }
                    }

                    // Update the text for numbers
                    text1 = freeHumans + "/" + totalHumans;

                }

                // Load your pre-made tile content XML file
                string xml = File.ReadAllText("Assets\\GameTitles.xml");
                // An empty template produces no tile update.
                if (xml.Length == 0)
                {
                    return;
                }

                xml = xml.Replace("[text1]", text1);
                xml = xml.Replace("[text2]", textAvailable);

                XmlDocument content = new XmlDocument();
                // Malformed XML throws here and is swallowed below, so no tile update is sent.
                content.LoadXml(xml);
                var notification = new TileNotification(content);
                TileUpdateManager.CreateTileUpdaterForApplication().Update(notification);
            }
            catch (Exception)
            {
            }
        }
    }
}
