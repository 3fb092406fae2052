// Stand-in for the Windows Runtime's Windows.Foundation namespaces, written for this project's callers.
using System;
using System.Collections.Generic;

namespace Windows.Foundation
{
	public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
	public class PropertySet : Dictionary<string, object>
	{
	}
}

namespace Windows.Foundation.Metadata
{
	public static class ApiInformation
	{
		// True when this stand-in defines a type of that full name.
		public static bool IsTypePresent(string typeName)
		{
			return typeof(ApiInformation).Assembly.GetType(typeName) != null;
		}
	}
}

namespace Windows.ApplicationModel.Activation
{
	public interface IActivatedEventArgs
	{
	}
}

namespace Windows.ApplicationModel.Core
{
	public static class CoreApplication
	{
		public static CoreApplicationView MainView { get; } = new CoreApplicationView();
	}

	public sealed class CoreApplicationView
	{
		public Windows.UI.Core.CoreWindow CoreWindow { get; } = new Windows.UI.Core.CoreWindow();
	}
}

namespace Windows.UI.Core
{
	public delegate void DispatchedHandler();

	public enum CoreDispatcherPriority { Normal }

	public sealed class CoreWindow
	{
		public CoreDispatcher Dispatcher { get; } = new CoreDispatcher();
	}

	public sealed class CoreDispatcher
	{
		// Runs the handler at once on the calling thread.
		public System.Threading.Tasks.Task RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
		{
			agileCallback();
			return System.Threading.Tasks.Task.CompletedTask;
		}
	}
}
