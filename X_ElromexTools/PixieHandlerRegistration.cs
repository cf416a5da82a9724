using System;
using System.Text;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Windows;

namespace Braveren.NGStudio.ElromexTools
{
  public class PixieHandlerRegistration : ExtenderRegistration
  {
    /// <summary>
    /// This extender needs IControlPanel and provides IPixieHandler. Both lists are handed out by
    /// GetDependencies.
    /// </summary>
    private static string[] dependon = { "IControlPanel" };
    private static string[] publish = { "IPixieHandler" };
    private static PixieHandler _pixieHandler;

    public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
    {
      depending = dependon;
      publishing = publish;
      return Error.NoError;
    }

    public override ExtenderRegistration.Error Init()
    {
      // Merge this assemblys resources into application resource merged dictionaries
      ResourceDictionary dict = new ResourceDictionary();
      // The pack URI loads Resources.xaml compiled into the X_Elromextools assembly.
      dict.Source = new Uri("pack://application:,,,/X_Elromextools;Component/Resources.xaml", UriKind.Absolute);
      Application.Current.Resources.MergedDictionaries.Add(dict);

      // register views in the ModelViewManager

      ModelViewManager.RegisterView(new PixieHandlerViewFactory());

      // create and publish the pixie handler

      bool started = StartHandler();
      
      IControlPanel cp = PublicInterface.Get<IControlPanel>();
      // The panel entry is always registered here when a panel exists. PostInit removes it again
      // with the same arguments unless developer mode is on.
      if (cp != null)
        cp.Register(200, StringTranslator.GetString("ElromexTools.Pixie"), "", 0, _pixieHandler.Model, "", (ILinkedToolTip)null);

      if (!started)
        return Error.SERVICE_BLANK;

      return Error.NoError;
    }

    /// <summary>
    /// Publishes the licence handler and its helper, then starts the handler; false when it does
    /// not start.
    /// </summary>
    public static bool StartHandler()
    {
      _pixieHandler = PixieHandler.Instance;
      // Both interfaces are published before the handler's own Init runs, so they are visible even
      // when Init fails.
      PublicInterface.Publish<IPixieHandler>(_pixieHandler);
      PublicInterface.Publish<IPixieHelper>(PixieHelper.Instance);
      return _pixieHandler.Init();
    }

    public override ExtenderRegistration.Error PostInit()
    {
      IControlPanel cp = PublicInterface.Get<IControlPanel>();
      IDeveloperTools devTools = PublicInterface.Get<IDeveloperTools>();

      if (cp != null)
      {
        // When no developer tools are published, this counts as not being in developer mode.
        if (!((devTools != null) && devTools.Developermode))
        {
          cp.Unregister(200, StringTranslator.GetString("ElromexTools.Pixie"), "", 0, _pixieHandler.Model);
        }
      }

      return Error.NoError;
    }

    public override ExtenderRegistration.Error ShutDown()
    {
      // Relies on Init having assigned _pixieHandler.
      _pixieHandler.Shutdown();
      return base.ShutDown();
    }
  }
}
