using System;
using System.Windows;
using System.Windows.Markup;

namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// {SkinResource Key} (or Path=Key) takes the value from the resources of the skin loaded at
    /// the time, and follows when another skin is chosen, as a dynamic resource does.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class SkinResourceExtension : MarkupExtension
    {
        public SkinResourceExtension()
        {
        }

        public SkinResourceExtension(object path)
        {
            Path = path;
        }

        /// <summary>
        /// The key of the skin resource.
        /// </summary>
        [ConstructorArgument("path")]
        public object Path { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Path == null)
            {
                throw new InvalidOperationException("SkinResource needs the key of a skin resource.");
            }
            return new DynamicResourceExtension(Path).ProvideValue(serviceProvider);
        }
    }
}
