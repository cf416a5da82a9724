/*
 * Turns an edit action into a display name by looking up a translation key through
 * StringTranslator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class EditActionsHelper
    {
        public static string EditActionToString(EditActions editAction)
        {
            string nameRef = string.Empty;
            // Only clipInsert and effectAdd have keys, and every other action returns the initial
            // empty string. For the two mapped actions the result is whatever TryGetString writes
            // to its out value.
            switch (editAction)
            {
                case EditActions.clipInsert:
                    StringTranslator.TryGetString("MECNS.EditAction_ClipInsert", out nameRef);
                    break;
                case EditActions.effectAdd:
                    StringTranslator.TryGetString("MECNS.EditAction_EffectAdd", out nameRef);
                    break;
                default:
                    break;
            }
            return nameRef;
        }
    }
}
