namespace NGStudio.Tests
{
    using System.Collections.Generic;
    using System.Windows.Input;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Editors.InlayEditor;
    using Xunit;

    /// <summary>
    /// The inlay editor (part 016): the view factory its Registration hands the model view
    /// manager. (The view itself hosts a Win32 window, which does not run here.)
    /// </summary>
    public class InlayEditorTests
    {
        [Fact]
        public void TheInlayViewIsMadeForTheInlayModelOnly()
        {
            InlayEditorModel model = new InlayEditorModel();
            Assert.Equal(MvRanking.PerfectMatch, new InlayEditorViewFactory().GetRanking(model, new MvViewHint()));
            Assert.Equal(MvRanking.MisMatch, new InlayEditorViewFactory().GetRanking(new Model(), new MvViewHint()));
        }
    }
}
