// Stand-in for the Windows Runtime's Windows.Storage namespaces: settings kept in memory, files in a real
// folder, LocalState under the working directory.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage
{
	public enum ApplicationDataCreateDisposition { Always }
	public enum CreationCollisionOption { ReplaceExisting }
	public enum FileAccessMode { ReadWrite }

	public sealed class ApplicationData
	{
		public static ApplicationData Current { get; } = new ApplicationData();

		public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();

		public StorageFolder LocalFolder
		{
			get { return new StorageFolder(Directory.CreateDirectory("LocalState").FullName); }
		}
	}

	public sealed class ApplicationDataContainer
	{
		private readonly Dictionary<string, ApplicationDataContainer> containers = new Dictionary<string, ApplicationDataContainer>();

		public ApplicationDataContainerSettings Values { get; } = new ApplicationDataContainerSettings();

		public IReadOnlyDictionary<string, ApplicationDataContainer> Containers
		{
			get { return containers; }
		}

		// Makes the named container, or returns it when it is there.
		public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
		{
			ApplicationDataContainer container;
			if(!containers.TryGetValue(name, out container))
				containers[name] = container = new ApplicationDataContainer();
			return container;
		}
	}

	public sealed class ApplicationDataContainerSettings : Dictionary<string, object>
	{
		// A key that is not there reads as null, as on Windows.
		public new object this[string key]
		{
			get { object value; TryGetValue(key, out value); return value; }
			set { base[key] = value; }
		}
	}

	public sealed class StorageFolder
	{
		private readonly string path;

		internal StorageFolder(string path)
		{
			this.path = path;
		}

		public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
		{
			var file = new StorageFile(Path.Combine(path, desiredName));
			File.WriteAllBytes(file.Path, new byte[0]);
			return Task.FromResult(file);
		}
	}

	public sealed class StorageFile
	{
		internal StorageFile(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public string Name
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		// Opened so that the file can be opened again, and deleted, while this stream is open, as on Windows.
		public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
		{
			return Task.FromResult<IRandomAccessStream>(new RandomAccessStream(File.Open(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)));
		}

		public Task<IRandomAccessStreamWithContentType> OpenReadAsync()
		{
			return Task.FromResult<IRandomAccessStreamWithContentType>(new RandomAccessStream(File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)));
		}

		public Task DeleteAsync()
		{
			File.Delete(Path);
			return Task.CompletedTask;
		}
	}
}

namespace Windows.Storage.Streams
{
	// Closed through IDisposable, as the Windows Runtime's streams are in .NET.
	public interface IRandomAccessStream : System.IDisposable
	{
		// The .NET stream over the file, as System.IO's AsStream gives it on Windows.
		Stream AsStream();
	}

	public interface IRandomAccessStreamWithContentType : IRandomAccessStream
	{
	}

	internal sealed class RandomAccessStream : IRandomAccessStreamWithContentType
	{
		private readonly Stream stream;

		internal RandomAccessStream(Stream stream)
		{
			this.stream = stream;
		}

		public Stream AsStream()
		{
			return stream;
		}

		public void Dispose()
		{
			stream.Dispose();
		}
	}
}
