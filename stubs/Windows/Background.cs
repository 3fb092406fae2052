// Stand-in for the Windows Runtime's Windows.ApplicationModel.Background: registrations kept in memory, and
// Windows' own part, running the registered tasks when a run or test says that their triggers fire.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
	public enum BackgroundAccessStatus { AlwaysAllowed, AllowedSubjectToSystemPolicy }

	public static class BackgroundExecutionManager
	{
		// As when the user lets the app work in the background.
		public static Task<BackgroundAccessStatus> RequestAccessAsync()
		{
			return Task.FromResult(BackgroundAccessStatus.AllowedSubjectToSystemPolicy);
		}
	}

	// Its presence tells that tiles are available (see ApiInformation.IsTypePresent).
	public sealed class ToastNotificationActionTrigger : IBackgroundTrigger
	{
	}

	public interface IBackgroundTrigger
	{
	}

	public sealed class TimeTrigger : IBackgroundTrigger
	{
		public TimeTrigger(uint freshnessTime, bool oneShot)
		{
			FreshnessTime = freshnessTime;
			OneShot = oneShot;
		}

		public uint FreshnessTime { get; }
		public bool OneShot { get; }
	}

	public sealed class BackgroundTaskBuilder
	{
		private IBackgroundTrigger trigger;

		public string Name { get; set; }
		public string TaskEntryPoint { get; set; }

		public void SetTrigger(IBackgroundTrigger trigger)
		{
			this.trigger = trigger;
		}

		public BackgroundTaskRegistration Register()
		{
			var registration = new BackgroundTaskRegistration(Name, TaskEntryPoint, trigger);
			BackgroundTaskRegistration.registrations.Add(registration.TaskId, registration);
			return registration;
		}
	}

	public sealed class BackgroundTaskRegistration
	{
		internal static readonly Dictionary<Guid, BackgroundTaskRegistration> registrations = new Dictionary<Guid, BackgroundTaskRegistration>();

		internal BackgroundTaskRegistration(string name, string taskEntryPoint, IBackgroundTrigger trigger)
		{
			Name = name;
			TaskEntryPoint = taskEntryPoint;
			Trigger = trigger;
		}

		public Guid TaskId { get; } = Guid.NewGuid();
		public string Name { get; }
		public string TaskEntryPoint { get; }
		public IBackgroundTrigger Trigger { get; }

		// A new snapshot each time, so that a loop over it can unregister.
		public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks
		{
			get { return new Dictionary<Guid, BackgroundTaskRegistration>(registrations); }
		}

		public void Unregister(bool cancelTask)
		{
			registrations.Remove(TaskId);
		}

		// Windows' part: for each registration, an instance of the class that its entry point names, found in
		// the assembly named like the entry point's namespace, is run. Gives, for each, whether the task
		// completed its deferral. A name that matches no class throws.
		public static List<bool> FireTriggers()
		{
			var completed = new List<bool>();
			foreach(var registration in AllTasks.Values)
			{
				string entryPoint = registration.TaskEntryPoint;
				Assembly assembly = Assembly.Load(entryPoint.Substring(0, entryPoint.LastIndexOf('.')));
				var task = (IBackgroundTask)Activator.CreateInstance(assembly.GetType(entryPoint, true));
				var instance = new BackgroundTaskInstance();
				task.Run(instance);
				completed.Add(instance.Deferral.Completed);
			}
			return completed;
		}
	}

	public interface IBackgroundTask
	{
		void Run(IBackgroundTaskInstance taskInstance);
	}

	public interface IBackgroundTaskInstance
	{
		BackgroundTaskDeferral GetDeferral();
	}

	internal sealed class BackgroundTaskInstance : IBackgroundTaskInstance
	{
		internal BackgroundTaskDeferral Deferral { get; } = new BackgroundTaskDeferral();

		public BackgroundTaskDeferral GetDeferral()
		{
			return Deferral;
		}
	}

	public sealed class BackgroundTaskDeferral
	{
		internal bool Completed { get; private set; }

		public void Complete()
		{
			Completed = true;
		}
	}
}
