using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Braveren.AppFramework;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;
using NGStudio;
using Xunit;

namespace NGStudio.Tests
{
	// The start publishes through the global PublicInterface: no other test runs beside it.
	[CollectionDefinition("Start", DisableParallelization = true)]
	public class StartCollection
	{
	}

	[Collection("Start")]
	public class StartTests : IDisposable
	{
		private readonly Problems _problems = new Problems();

		public StartTests()
		{
			Probe.Calls.Clear();
			Trace.Listeners.Add(_problems);
		}

		public void Dispose()
		{
			Trace.Listeners.Remove(_problems);
		}

		/// <summary>
		/// What the host reports: the lines it traces.
		/// </summary>
		private class Problems : TraceListener
		{
			public readonly List<string> Lines = new List<string>();

			public override void Write(string message)
			{
			}

			public override void WriteLine(string message)
			{
				if (message.Contains("NGStudio: "))
					Lines.Add(message);
			}
		}

		[Fact]
		public void EveryListedExtenderResolvesAndOrdersWithNothingUnpublished()
		{
			ExtenderHost host = new ExtenderHost();
			List<string> typeNames = Extenders.TypeNames.Where(n => !NeedWpf.ContainsKey(n)).ToList();
			List<ExtenderRegistration> extenders = host.Create(typeNames);
			// BraverenApplication publishes ISettings before the extenders start; the skipped
			// extenders publish theirs.
			List<ExtenderRegistration> ordered = host.Order(extenders, NeedWpf.Values.SelectMany(v => v[1]).Concat(new[] { "ISettings" }));

			Assert.Equal(Extenders.TypeNames.Length - NeedWpf.Count, ordered.Count);
			Assert.Empty(_problems.Lines);
			HashSet<string> published = new HashSet<string>(ordered.SelectMany(e => { string[] d, p; e.GetDependencies(out d, out p); return p; }));
			published.UnionWith(NeedWpf.Values.SelectMany(v => v[1]));
			published.Add("ISettings");
			Assert.Empty(NeedWpf.Where(n => Extenders.TypeNames.Contains(n.Key)).SelectMany(n => n.Value[0]).Where(d => !published.Contains(d)));
		}

		/// <summary>
		/// Skipped, as WPF's own assemblies don't load here: the listed extenders whose class or
		/// GetDependencies needs WPF. Their dependencies and publishes (private in the code) are
		/// copied here and checked against the others.
		/// </summary>
		private static readonly Dictionary<string, string[][]> NeedWpf = new Dictionary<string, string[][]>
		{
			// 009: holds the background job control (a WPF control) in a field
			{ "DesktopNS.DesktopRegistration, Desktop", new[] {
				new[] { "IDocumentMgr", "ISystem", "ISkin", "ISkinPackageDefault", "ISkinPackageElromex", "ISettings", "IEditorModelManager",
					"IControlPanel", "ICommandSequenceManager", "IAssetWatcherService", "IPixieHandler", "IEffectManager" },
				new[] { "IDesktop", "IBackgroundJobDisplay", "IStatistics", "ICommandErrorHandler" } } },
			// 030: registers the help and e-store view commands from XAML inside GetDependencies
			{ "Braveren.NGStudio.HelpTools.HelpToolsExtenderRegistration, X_HelpTools", new[] { new[] { "ISkinPackageDefault" }, new string[0] } },
		};

		[Fact]
		public void ExtenderInitialisesAfterTheRegistrationThatPublishesWhatItNeeds()
		{
			ExtenderHost host = new ExtenderHost();
			host.Start(new[] { Name<NeedsCommandRegistry>(), "Braveren.TaltaNia.Registration, Braveren.TaltaNia" });

			Assert.Empty(_problems.Lines);
			Assert.Equal(new[] { "NeedsCommandRegistry.Init found ICommandRegistry", "NeedsCommandRegistry.PostInit" }, Probe.Calls);
			Assert.NotNull(PublicInterface.Get<ICommandSequenceManager>());

			TestSetup.ShutDown(host);
			TestSetup.ShutDown(host);
			Assert.Equal(new[] { "NeedsCommandRegistry.ShutDown" }, Probe.Calls.Skip(2));
		}

		[Fact]
		public void FailedInitIsReportedAndTheStartGoesOnWithoutItButABlankServiceStaysIn()
		{
			ExtenderHost host = new ExtenderHost();
			host.Start(new[] { Name<NeedsFailing>(), Name<Failing>(), Name<Blank>(), Name<Plain>() });
			TestSetup.ShutDown(host);

			Assert.Equal(new[] { "Failing.Init", "NeedsFailing.Init", "Blank.Init", "Plain.Init", "NeedsFailing.PostInit", "Blank.PostInit", "Plain.PostInit",
				"Plain.ShutDown", "Blank.ShutDown", "NeedsFailing.ShutDown" }, Probe.Calls);
			Assert.Equal(2, _problems.Lines.Count);
			Assert.Contains("Failing.Init failed: MandatoryPublishNotPresent", _problems.Lines[0]);
			Assert.Contains("Blank.Init failed: SERVICE_BLANK", _problems.Lines[1]);
		}

		[Fact]
		public void UnknownTypeMissingDependencyAndCycleAreReportedNotHungOn()
		{
			ExtenderHost host = new ExtenderHost();
			host.Start(new[] { "NoSuch.Registration, NoSuch", Name<CycleA>(), Name<NeedsNobody>(), Name<CycleB>() });

			Assert.Equal(new[] { "NeedsNobody.Init", "CycleA.Init", "CycleB.Init" }, Probe.Calls.Where(c => c.EndsWith(".Init")));
			Assert.Equal(3, _problems.Lines.Count);
			Assert.Contains(_problems.Lines, p => p.Contains("INobody"));
			Assert.Contains(_problems.Lines, p => p.Contains("cycle"));
		}

		/// <summary>
		/// The desktop's import page (made in its PostInit) shows the import enums through their
		/// converter, which loads the dictionary their attribute names; a missing one ends the start.
		/// </summary>
		[Fact]
		public void TheApiEnumsTextsAreCompiledIntoTheApiWhereTheirConverterLoadsThem()
		{
			System.Reflection.Assembly api = typeof(SubfolderType).Assembly;
			Type[] types;
			try { types = api.GetTypes(); }
			// WPF's own assemblies don't load here: the types that need them are left out.
			catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
			const string component = "Braveren.NGStudio.Api;component/";
			List<Type> enums = types.Where(t => t != null && t.IsEnum && t.IsDefined(typeof(SetLocalizationDictionaryAttribute), false)).ToList();
			string type;
			byte[] baml;
			List<string> missing = new List<string>();
			using (ResourceReader resources = new ResourceReader(api.GetManifestResourceStream("Braveren.NGStudio.Api.g.resources")))
				foreach (Type e in enums)
				{
					string uri = LocalizationHelper.GetLocalizationDictionaryUri(e).OriginalString;
					Assert.StartsWith(component, uri);
					resources.GetResourceData(Path.ChangeExtension(uri.Substring(component.Length), ".baml").ToLowerInvariant(), out type, out baml);
					string keys = Encoding.UTF8.GetString(baml);
					missing.AddRange(Enum.GetNames(e).Select(v => e.FullName + "/" + v).Where(key => !keys.Contains(key)));
				}

			Assert.Contains(typeof(SubfolderType), enums);
			Assert.Contains(typeof(Braveren.NGStudio.Api.Export.BurnImageType), enums);
			Assert.Empty(missing);
		}

		private static string Name<T>()
		{
			return typeof(T).AssemblyQualifiedName;
		}

		// Test-only extenders: they log their calls and depend on / publish the names they are given.
		public abstract class Probe : ExtenderRegistration
		{
			public static readonly List<string> Calls = new List<string>();
			protected string[] Depends = new string[0];
			protected string[] Publishes = new string[0];
			protected Error InitResult = Error.NoError;

			public override Error GetDependencies(out string[] depending, out string[] publishing)
			{
				depending = Depends;
				publishing = Publishes;
				return Error.NoError;
			}

			public override Error Init()
			{
				Calls.Add(GetType().Name + ".Init");
				return InitResult;
			}

			public override Error PostInit()
			{
				Calls.Add(GetType().Name + ".PostInit");
				return Error.NoError;
			}

			public override Error ShutDown()
			{
				Calls.Add(GetType().Name + ".ShutDown");
				return Error.NoError;
			}
		}

		public class NeedsCommandRegistry : Probe
		{
			public NeedsCommandRegistry() { Depends = new[] { "ICommandRegistry" }; }

			public override Error Init()
			{
				Calls.Add(GetType().Name + ".Init " + (PublicInterface.Get<ICommandRegistry>() != null ? "found" : "missed") + " ICommandRegistry");
				return Error.NoError;
			}
		}

		public class Failing : Probe
		{
			public Failing() { Publishes = new[] { "IFailing" }; InitResult = Error.MandatoryPublishNotPresent; }
		}

		/// <summary>
		/// Its service is blank, as the licence handler's is without a licence.
		/// </summary>
		public class Blank : Probe
		{
			public Blank() { InitResult = Error.SERVICE_BLANK; }
		}

		public class NeedsFailing : Probe
		{
			public NeedsFailing() { Depends = new[] { "IFailing" }; }
		}

		public class Plain : Probe
		{
		}

		public class NeedsNobody : Probe
		{
			public NeedsNobody() { Depends = new[] { "INobody" }; }
		}

		public class CycleA : Probe
		{
			public CycleA() { Depends = new[] { "ICycleB" }; Publishes = new[] { "ICycleA" }; }
		}

		public class CycleB : Probe
		{
			public CycleB() { Depends = new[] { "ICycleA" }; Publishes = new[] { "ICycleB" }; }
		}
	}
}
