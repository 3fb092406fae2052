// The game's and Windows' part in a run: stores the villager counts and the schedule, shows them on the live
// tile, registers the tile's background task, and fires its trigger as Windows would.
// Arguments: FREE TOTAL TEXT [MINUTES:FREED:ADDED ...], minutes from now, negative in the past.
using System;
using System.IO;
using System.Linq;
using TheTribez_WinStoreUtils;
using Windows.ApplicationModel.Background;
using Windows.Storage;

static class Program
{
	static void Main(string[] args)
	{
		// Windows starts an app in its package's folder.
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		var settings = ApplicationData.Current.LocalSettings;
		settings.Values["freeHumans"] = int.Parse(args[0]);
		settings.Values["totalHumans"] = int.Parse(args[1]);
		settings.Values["textAvailable"] = args[2];
		int[][] entries = args.Skip(3).Select(entry => entry.Split(':').Select(int.Parse).ToArray()).ToArray();
		var dates = settings.CreateContainer("TilesDate", ApplicationDataCreateDisposition.Always);
		dates.Values["timesOnHumans"] = entries.Select(entry => DateTimeOffset.Now.AddMinutes(entry[0])).ToArray();
		dates.Values["countOnHumans"] = entries.Select(entry => entry[1]).ToArray();
		dates.Values["newcountOnHumans"] = entries.Select(entry => entry[2]).ToArray();

		TileUpdater.UpdateTiles(args[0] + "/" + args[1], args[2]);
		TileUpdater.RegisterBackgroundTask();
		Console.WriteLine("triggers fired; deferrals completed: " + string.Join(", ", BackgroundTaskRegistration.FireTriggers()));
	}
}
