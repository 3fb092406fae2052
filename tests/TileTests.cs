/*
 * Exercises the game's tile helper and its background worker against the settings store, the app's
 * tile updater and the task registry, checking the XML the tile shows. Store writes counts and a
 * schedule as the game would; then the static helper, a fired task trigger or a direct worker call
 * refreshes the tile. Each test starts from empty settings, no registered task and a blank tile.
 */
using System;
using System.IO;
using System.Linq;
using TheTribez_WinStoreUtils;
using TilesUpdater;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;
using Xunit;

// The settings, the tile and the registrations are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TileTests
{
	/// <summary>
	/// Fully qualified to tell the Windows tile updater apart from the game's TileUpdater class. It
	/// is static, so every test reads the same tile through ShownXml.
	/// </summary>
	private static readonly Windows.UI.Notifications.TileUpdater Tile = TileUpdateManager.CreateTileUpdaterForApplication();

	/// <summary>
	/// xUnit builds a new instance for each test, so this reset runs before every one, and a task
	/// or tile left by an earlier test cannot affect the next.
	/// </summary>
	public TileTests()
	{
		// Windows starts the app, and its task, in the package's folder.
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		ApplicationData.Current.LocalSettings.Values.Clear();
		TheTribez_WinStoreUtils.TileUpdater.UnregisterBackgroundTask();
		Tile.Clear();
	}

	// Stores the counts as the game does, with schedule entries of (minutes from now, freed, added).
	private static void Store(int free, int total, string text, params int[][] entries)
	{
		var settings = ApplicationData.Current.LocalSettings;
		settings.Values["freeHumans"] = free;
		settings.Values["totalHumans"] = total;
		settings.Values["textAvailable"] = text;
		var dates = settings.CreateContainer("TilesDate", ApplicationDataCreateDisposition.Always);
		// Negative minutes put an entry in the past, so it counts as due, while positive ones stay
		// pending. The three arrays line up by index.
		dates.Values["timesOnHumans"] = entries.Select(entry => DateTimeOffset.Now.AddMinutes(entry[0])).ToArray();
		dates.Values["countOnHumans"] = entries.Select(entry => entry[1]).ToArray();
		dates.Values["newcountOnHumans"] = entries.Select(entry => entry[2]).ToArray();
	}

	[Fact]
	public void UpdateTilesShowsBothTexts()
	{
		TheTribez_WinStoreUtils.TileUpdater.UpdateTiles("3/10", "Villagers are free");
		Assert.Contains("<text id=\"1\">3/10</text><text id=\"2\">Villagers are free</text>", Tile.ShownXml);
	}

	[Fact]
	public void ClearTilesEmptiesTheTile()
	{
		TheTribez_WinStoreUtils.TileUpdater.UpdateTiles("3/10", "Villagers are free");
		TheTribez_WinStoreUtils.TileUpdater.ClearTiles();
		Assert.Null(Tile.ShownXml);
	}

	[Fact]
	public void TheTaskIsRegisteredOnceEvery15MinutesAndUnregistered()
	{
		TheTribez_WinStoreUtils.TileUpdater.RegisterBackgroundTask();
		// The second call checks that registering again does not add a duplicate.
		TheTribez_WinStoreUtils.TileUpdater.RegisterBackgroundTask();
		var registration = Assert.Single(BackgroundTaskRegistration.AllTasks.Values);
		Assert.Equal("TheTribez_TilesUpdaterTask", registration.Name);
		var trigger = Assert.IsType<TimeTrigger>(registration.Trigger);
		// A 15-minute freshness with OneShot false makes the trigger repeat.
		Assert.Equal(15u, trigger.FreshnessTime);
		Assert.False(trigger.OneShot);

		TheTribez_WinStoreUtils.TileUpdater.UnregisterBackgroundTask();
		Assert.Empty(BackgroundTaskRegistration.AllTasks);
	}

	[Fact]
	public void TheFiredTaskShowsTheCountsWithTheDueEntries()
	{
		Store(3, 10, "Villagers are free", new[] { -60, 1, 1 }, new[] { -5, 2, 1 }, new[] { 60, 4, 1 });
		TheTribez_WinStoreUtils.TileUpdater.RegisterBackgroundTask();
		Assert.Equal(new[] { true }, BackgroundTaskRegistration.FireTriggers());
		// Only the two past entries count, giving free 3 + (1+1) + (2+1) = 8 and total 10 + 1 + 1
		// = 12. The entry an hour ahead is left out.
		Assert.Contains("<text id=\"1\">8/12</text><text id=\"2\">Villagers are free</text>", Tile.ShownXml);
	}

	[Fact]
	public void MarkupInATextLeavesTheTileAsItWas()
	{
		TheTribez_WinStoreUtils.TileUpdater.UpdateTiles("3/10", "Villagers are free");
		string shown = Tile.ShownXml;
		// Markup in the text is expected to leave the earlier tile unchanged rather than show
		// anything.
		TheTribez_WinStoreUtils.TileUpdater.UpdateTiles("3/10", "Free <villagers>");
		Assert.Equal(shown, Tile.ShownXml);
	}

	[Theory]
	[InlineData("missing count")]
	[InlineData("arrays of different lengths")]
	public void TheTaskLeavesTheTileAsItWasWithoutUsableCounts(string fault)
	{
		TheTribez_WinStoreUtils.TileUpdater.UpdateTiles("3/10", "Villagers are free");
		string shown = Tile.ShownXml;
		Store(4, 10, "Villagers are free", new[] { -60, 1, 1 });
		var settings = ApplicationData.Current.LocalSettings;
		// Either drops totalHumans or makes countOnHumans two entries long while the other arrays
		// have one.
		if(fault == "missing count")
			settings.Values.Remove("totalHumans");
		else
			settings.Containers["TilesDate"].Values["countOnHumans"] = new[] { 1, 2 };
		// Calls the worker directly, without registering or firing the task.
		TilesUpdateWorker.UpdateTiles();
		Assert.Equal(shown, Tile.ShownXml);
	}

	[Fact]
	public void ALaterDueEntryAddsItsNewVillagersAfterAFirstOfZero()
	{
		Store(3, 10, "Villagers are free", new[] { -60, 1, 0 }, new[] { -5, 2, 5 });
		TilesUpdateWorker.UpdateTiles();
		// Free is 3 + (1+0) + (2+5) = 11 and total is 10 + 0 + 5 = 15, so the zero in the first
		// entry must not stop the second entry from adding.
		Assert.Contains("<text id=\"1\">11/15</text>", Tile.ShownXml);
	}
}
