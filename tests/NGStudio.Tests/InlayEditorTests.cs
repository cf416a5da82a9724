namespace NGStudio.Tests
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Editors.InlayEditor;
    using Xunit;

    /// <summary>
    /// The inlay editor (part 016): its model, which the Win32 host of its view writes into.
    /// </summary>
    public class InlayEditorTests
    {
        [Fact]
        public void The_inlay_model_hands_the_hosts_input_on_and_reports_loading_once()
        {
            InlayEditorModel model = new InlayEditorModel();
            List<string> events = new List<string>();
            model.Win32MouseDown += (wParam, x, y) => events.Add("down " + wParam + " " + x + " " + y);
            model.Win32KeyUp += (key, keyChar, modifiers) => events.Add("up " + key + " " + keyChar + " " + modifiers);
            model.InlayLoaded += () => events.Add("loaded");

            model.MouseDown = new Win32MouseData { wParam = 1, x = 20, y = 30 };
            model.KeyUp = new Win32KeyData { Key = Key.A, KeyChar = 'a', Modifiers = ModifierKeys.Shift };
            model.IsInlayLoaded = true;
            model.IsInlayLoaded = true;

            Assert.Equal(new[] { "down 1 20 30", "up A a Shift", "loaded" }, events);
            Assert.Equal(MvRanking.PerfectMatch, new InlayEditorViewFactory().GetRanking(model, new MvViewHint()));
            Assert.Equal(MvRanking.MisMatch, new InlayEditorViewFactory().GetRanking(new Model(), new MvViewHint()));
        }
    }
}
