using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;

namespace NGStudio
{
	/// <summary>
	/// Creates the extenders from their type names, initialises each after every extender that
	/// publishes a name it depends on, then post-initialises them, and shuts them down in reverse
	/// order. An error code that an extender returns is traced and the start goes on; an extender
	/// whose Init misses what it needs (MandatoryPublishNotPresent) is left out of PostInit and
	/// ShutDown, one whose service stays blank (SERVICE_BLANK) is not. An exception is not caught.
	/// </summary>
	public class ExtenderHost
	{
		private readonly List<ExtenderRegistration> _started = new List<ExtenderRegistration>();

		public void Start(IEnumerable<string> typeNames)
		{
			// Names published before the start (ISettings by BraverenApplication) count as published.
			ICollection<Type> types;
			PublicInterface.GetTypes(out types);

			foreach (ExtenderRegistration extender in Order(Create(typeNames), types.Select(t => t.Name)))
			{
				ExtenderRegistration.Error error = extender.Init();
				if (error != ExtenderRegistration.Error.NoError)
					Report("{0}.Init failed: {1}", extender.GetType().FullName, error);
				// A blank service has published and registered what it has (e.g. the licence
				// handler, unlicensed): its PostInit and ShutDown still run.
				if (error != ExtenderRegistration.Error.MandatoryPublishNotPresent)
					_started.Add(extender);
			}
			foreach (ExtenderRegistration extender in _started)
			{
				ExtenderRegistration.Error error = extender.PostInit();
				if (error != ExtenderRegistration.Error.NoError)
					Report("{0}.PostInit failed: {1}", extender.GetType().FullName, error);
			}
		}

		public void ShutDown()
		{
			for (int i = _started.Count - 1; i >= 0; i--)
			{
				ExtenderRegistration.Error error = _started[i].ShutDown();
				if (error != ExtenderRegistration.Error.NoError)
					Report("{0}.ShutDown failed: {1}", _started[i].GetType().FullName, error);
			}
			_started.Clear();
		}

		public List<ExtenderRegistration> Create(IEnumerable<string> typeNames)
		{
			List<ExtenderRegistration> extenders = new List<ExtenderRegistration>();
			foreach (string typeName in typeNames)
			{
				Type type = Type.GetType(typeName);
				if (type == null)
					Report("Extender type not found: {0}", typeName);
				else
					extenders.Add((ExtenderRegistration)Activator.CreateInstance(type, true));
			}
			return extenders;
		}

		/// <summary>
		/// Orders the extenders so that each comes after every extender that publishes a name it
		/// depends on (all of them, where several list the name); otherwise they keep their given order. A name that neither an extender nor
		/// publishedBefore publishes, and a cycle, are reported, and the extenders concerned still
		/// take their place (those of a cycle at the end, in the given order).
		/// </summary>
		public List<ExtenderRegistration> Order(IEnumerable<ExtenderRegistration> extenders, IEnumerable<string> publishedBefore)
		{
			Dictionary<ExtenderRegistration, string[]> depending = new Dictionary<ExtenderRegistration, string[]>();
			Dictionary<ExtenderRegistration, string[]> publishing = new Dictionary<ExtenderRegistration, string[]>();
			List<ExtenderRegistration> pending = new List<ExtenderRegistration>();
			foreach (ExtenderRegistration extender in extenders)
			{
				string[] depends, publishes;
				ExtenderRegistration.Error error = extender.GetDependencies(out depends, out publishes);
				if (error != ExtenderRegistration.Error.NoError)
				{
					Report("{0}.GetDependencies failed: {1}", extender.GetType().FullName, error);
					continue;
				}
				depending[extender] = depends ?? new string[0];
				publishing[extender] = publishes ?? new string[0];
				pending.Add(extender);
			}

			// A name that an extender publishes waits for that extender, even when published before.
			HashSet<string> publishable = new HashSet<string>(publishing.Values.SelectMany(p => p));
			HashSet<string> published = new HashSet<string>(publishedBefore.Where(n => !publishable.Contains(n)));
			foreach (ExtenderRegistration extender in pending)
				foreach (string name in depending[extender].Where(d => !publishable.Contains(d) && !published.Contains(d)))
				{
					Report("{0} depends on {1}, which nothing publishes", extender.GetType().FullName, name);
					published.Add(name);
				}

			List<ExtenderRegistration> ordered = new List<ExtenderRegistration>();
			while (pending.Count > 0)
			{
				ExtenderRegistration next = pending.FirstOrDefault(e => depending[e].All(published.Contains));
				if (next == null)
				{
					Report("Dependency cycle, left in the given order: {0}", string.Join(", ", pending.Select(e => e.GetType().FullName)));
					ordered.AddRange(pending);
					break;
				}
				ordered.Add(next);
				pending.Remove(next);
				// A name that several extenders list is published once the last of them has run.
				published.UnionWith(publishing[next].Where(n => !pending.Any(e => publishing[e].Contains(n))));
			}
			return ordered;
		}

		private void Report(string format, params object[] args)
		{
			DebugLog.Traceln(0, 0, "NGStudio: {0}", string.Format(format, args));
		}
	}
}
