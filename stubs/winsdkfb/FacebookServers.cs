// Stand-in for Facebook's servers: holds the Graph objects that a run or test gives it, and keeps each
// dialog and post that it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace winsdkfb
{
	public static class FacebookServers
	{
		private static readonly Dictionary<string, string> objects = new Dictionary<string, string>();

		// What the servers received, in order.
		public static List<FacebookCall> Received { get; } = new List<FacebookCall>();

		// Holds the Graph object at the path, as JSON text; a leading '/' makes no difference.
		public static void Put(string path, string json)
		{
			objects[path.TrimStart('/')] = json;
		}

		// Drops every object and every call received.
		public static void Clear()
		{
			objects.Clear();
			Received.Clear();
		}

		internal static string Find(string path)
		{
			string json;
			objects.TryGetValue(path.TrimStart('/'), out json);
			return json;
		}

		// Keeps the call, with the bytes of an uploaded FBMediaStream in its place, and writes it as one line.
		internal static void Receive(string kind, IDictionary<string, object> parameters)
		{
			var call = new FacebookCall(kind, new Dictionary<string, object>());
			foreach(var parameter in parameters ?? new Dictionary<string, object>())
			{
				var media = parameter.Value as FBMediaStream;
				if(media == null)
				{
					call.Parameters[parameter.Key] = parameter.Value;
					continue;
				}
				var bytes = new MemoryStream();
				media.Stream.AsStream().CopyTo(bytes);
				call.Parameters[parameter.Key] = bytes.ToArray();
			}
			Received.Add(call);
			Console.WriteLine("facebook: " + kind + " " + string.Join(", ", call.Parameters.Select(p => p.Key + "=" + (p.Value is byte[] ? ((byte[])p.Value).Length + " bytes" : p.Value))));
		}
	}

	public sealed class FacebookCall
	{
		internal FacebookCall(string kind, Dictionary<string, object> parameters)
		{
			Kind = kind;
			Parameters = parameters;
		}

		// The dialog's kind, or the post's path.
		public string Kind { get; }
		public Dictionary<string, object> Parameters { get; }
	}
}
