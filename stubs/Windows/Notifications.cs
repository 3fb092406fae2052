// Stand-in for the Windows Runtime's XML and tile types: the tile is written to standard output and kept
// as the XML that it shows.
using System;

namespace Windows.Data.Xml.Dom
{
	public sealed class XmlDocument
	{
		private readonly System.Xml.XmlDocument document = new System.Xml.XmlDocument();

		// Malformed XML throws, as on Windows.
		public void LoadXml(string xml)
		{
			document.LoadXml(xml);
		}

		public string GetXml()
		{
			return document.OuterXml;
		}
	}
}

namespace Windows.UI.Notifications
{
	public sealed class TileNotification
	{
		public TileNotification(Windows.Data.Xml.Dom.XmlDocument content)
		{
			Content = content;
		}

		public Windows.Data.Xml.Dom.XmlDocument Content { get; }
	}

	public static class TileUpdateManager
	{
		private static readonly TileUpdater application = new TileUpdater();

		public static TileUpdater CreateTileUpdaterForApplication()
		{
			return application;
		}
	}

	public sealed class TileUpdater
	{
		internal TileUpdater()
		{
		}

		// The XML that the tile shows, or null when it shows nothing.
		public string ShownXml { get; private set; }

		public void Update(TileNotification notification)
		{
			ShownXml = notification.Content.GetXml();
			Console.WriteLine("tile: " + ShownXml);
		}

		public void Clear()
		{
			ShownXml = null;
			Console.WriteLine("tile: cleared");
		}
	}
}
