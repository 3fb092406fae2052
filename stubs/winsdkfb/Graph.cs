// Stand-in for the Facebook SDK's Graph calls, answered from FacebookServers; objects parsed with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Foundation.Collections;

namespace winsdkfb.Graph
{
	public delegate object FBJsonClassFactory(string jsonText);

	public sealed class FBPaginatedArray
	{
		private readonly string path;
		private readonly FBJsonClassFactory objectFactory;

		public FBPaginatedArray(string path, PropertySet parameters, FBJsonClassFactory objectFactory)
		{
			// The parameters are dropped, so any fields or limits asked for change nothing here,
			// unlike the real SDK, which sends them with the Graph request.
			this.path = path;
			this.objectFactory = objectFactory;
		}

		// Each item of the "data" array at the path, through the factory.
		public Task<FBResult> FirstAsync()
		{
			// Every item comes back at once; the real FirstAsync gives only the first page of
			// them.
			string json = FacebookServers.Find(path);
			if(json == null)
				return Task.FromResult(new FBResult(new FBError("Unknown path: " + path)));
			IReadOnlyList<object> items = JObject.Parse(json)["data"].Select(item => objectFactory(item.ToString(Formatting.None))).ToList();
			return Task.FromResult(new FBResult(items));
		}
	}

	public sealed class FBSingleValue
	{
		private readonly string path;
		private readonly PropertySet parameters;
		private readonly FBJsonClassFactory objectFactory;

		public FBSingleValue(string path, PropertySet parameters, FBJsonClassFactory objectFactory)
		{
			this.path = path;
			this.parameters = parameters;
			this.objectFactory = objectFactory;
		}

		public Task<FBResult> GetAsync()
		{
			string json = FacebookServers.Find(path);
			if(json == null)
				return Task.FromResult(new FBResult(new FBError("Unknown path: " + path)));
			return Task.FromResult(new FBResult(objectFactory(json)));
		}

		// The servers keep the post and answer with its new id.
		public Task<FBResult> PostAsync()
		{
			FacebookServers.Receive(path, parameters);
			return Task.FromResult(new FBResult(objectFactory(JsonConvert.SerializeObject(new { id = Guid.NewGuid().ToString("N") }))));
		}
	}

	public sealed class FBUser
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public FBProfilePictureData Picture { get; set; }

		public static FBUser FromJson(string jsonText)
		{
			return JsonConvert.DeserializeObject<FBUser>(jsonText);
		}
	}

	public sealed class FBProfilePictureData
	{
		public FBProfilePicture Data { get; set; }
	}

	public sealed class FBProfilePicture
	{
		public string Url { get; set; }
	}

	public sealed class FBAppRequest
	{
		public string Id { get; set; }
		public FBUser From { get; set; }

		public static FBAppRequest FromJson(string jsonText)
		{
			return JsonConvert.DeserializeObject<FBAppRequest>(jsonText);
		}
	}

	public sealed class FBGroup
	{
		public string Id { get; set; }

		public static FBGroup FromJson(string jsonText)
		{
			return JsonConvert.DeserializeObject<FBGroup>(jsonText);
		}
	}
}
