/*
 * Localized strings for XAML: each static property reads StringTranslator.GetString with a key
 * spelled exactly like the property's own name. Nothing is cached here, so every read of a
 * property asks the translator again. Adding a string means adding a property whose key matches
 * its name.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// Localized strings that XAML reads with x:Static; each is the string resource of its own name.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The key repeats the property name exactly, so renaming a property means changing its key
        /// string too; XAML that refers to the old name through x:Static would stop resolving.
        /// </summary>
        public static string TitleEditor_FontExpander_Title { get { return StringTranslator.GetString("TitleEditor_FontExpander_Title"); } }
        public static string TitleEditor_LookExpander_Title { get { return StringTranslator.GetString("TitleEditor_LookExpander_Title"); } }
        public static string TitleEditor_BackgroundExpander_Title { get { return StringTranslator.GetString("TitleEditor_BackgroundExpander_Title"); } }
        public static string MediaEditor_AttributesControlPanel_StereoscopicExpander_Title { get { return StringTranslator.GetString("MediaEditor_AttributesControlPanel_StereoscopicExpander_Title"); } }
        /// <summary>
        /// Tool tips come in pairs: a ...ToolTipName string and a ...Key string for the same
        /// command.
        /// </summary>
        public static string TitleEditor_SlideRightToolTipName { get { return StringTranslator.GetString("TitleEditor_SlideRightToolTipName"); } }
        public static string TitleEditor_SlideRightKey { get { return StringTranslator.GetString("TitleEditor_SlideRightKey"); } }
        /// <summary>
        /// The key keeps the property's spelling, Nam included; both must stay identical.
        /// </summary>
        public static string TitleEditor_AnimateToolTipNam { get { return StringTranslator.GetString("TitleEditor_AnimateToolTipNam"); } }
        public static string TitleEditor_AnimateKey { get { return StringTranslator.GetString("TitleEditor_AnimateKey"); } }
        public static string TitleEditor_SettingToolTipNam { get { return StringTranslator.GetString("TitleEditor_SettingToolTipNam"); } }
        public static string TitleEditor_SettingKey { get { return StringTranslator.GetString("TitleEditor_SettingKey"); } }
        public static string TitleEditor_EasingToolTipName { get { return StringTranslator.GetString("TitleEditor_EasingToolTipName"); } }
        public static string TitleEditor_EasingKey { get { return StringTranslator.GetString("TitleEditor_EasingKey"); } }
        /// <summary>
        /// Divider has only a tool tip name and no matching Key entry.
        /// </summary>
        public static string TitleEditor_DividerToolTipName { get { return StringTranslator.GetString("TitleEditor_DividerToolTipName"); } }
    }
}
