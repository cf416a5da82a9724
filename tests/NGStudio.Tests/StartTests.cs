using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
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
	public class StartTests
	{
		public StartTests()
		{
			Probe.Calls.Clear();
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
			Assert.Empty(host.Problems);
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

			Assert.Empty(host.Problems);
			Assert.IsType<Braveren.TaltaNia.Registration>(host.Started[0]);
			Assert.Equal(new[] { "NeedsCommandRegistry.Init found ICommandRegistry", "NeedsCommandRegistry.PostInit" }, Probe.Calls);
			Assert.NotNull(PublicInterface.Get<ICommandSequenceManager>());

			host.ShutDown();
			Assert.Equal("NeedsCommandRegistry.ShutDown", Probe.Calls.Last());
			Assert.Empty(host.Started);
		}

		[Fact]
		public void FailedInitIsReportedAndTheStartGoesOnWithoutIt()
		{
			ExtenderHost host = new ExtenderHost();
			host.Start(new[] { Name<NeedsFailing>(), Name<Failing>(), Name<Plain>() });
			host.ShutDown();

			Assert.Equal(new[] { "Failing.Init", "NeedsFailing.Init", "Plain.Init", "NeedsFailing.PostInit", "Plain.PostInit",
				"Plain.ShutDown", "NeedsFailing.ShutDown" }, Probe.Calls);
			Assert.Contains("Failing.Init failed", Assert.Single(host.Problems));
		}

		[Fact]
		public void UnknownTypeMissingDependencyAndCycleAreReportedNotHungOn()
		{
			ExtenderHost host = new ExtenderHost();
			host.Start(new[] { "NoSuch.Registration, NoSuch", Name<CycleA>(), Name<NeedsNobody>(), Name<CycleB>() });

			Assert.Equal(new[] { "NeedsNobody.Init", "CycleA.Init", "CycleB.Init" }, Probe.Calls.Where(c => c.EndsWith(".Init")));
			Assert.Equal(3, host.Problems.Count);
			Assert.Contains(host.Problems, p => p.Contains("INobody"));
			Assert.Contains(host.Problems, p => p.Contains("cycle"));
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
