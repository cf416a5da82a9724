using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// None is zero, the default value of the enum: the inspector is hidden. Only BasicMeta asks
    /// for basic information; AdvancedMeta shows sections and full editors, the others editors in
    /// pop-ups.
    /// </summary>
    public enum AssetInspectorLevelOfDetail
    {
        None,
        Compact,
        Full,
        Essentials,
        BasicMeta,
        Standard,
        AdvancedMeta,
        Detailed,
        Media,
        Hidden = None,
    }

    public interface IAssetInspectorModel : ICommandEnabledModel, Braveren.AppFramework.WPF.IModel, System.ComponentModel.INotifyPropertyChanged, ICommandSequenceHolder, IPublicInterface
    {
        AssetInspectorLevelOfDetail Detail { get; set; }
        ValuePropertyBag PropertyBag { get; }

        /// <summary>
        /// Assets is write-only; the model takes its assets through this setter and exposes no
        /// getter.
        /// </summary>
        IList<object> Assets { set; }
    }
}
