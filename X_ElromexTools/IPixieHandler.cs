using System;
using Braveren.AppFramework;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// The licence state of the product: its edition, the codecs and features it enables, and the
    /// licence dialogs (PixieHandler publishes it).
    /// </summary>
    public interface IPixieHandler : IPublicInterface
    {
        PixieSKUCode SKU { get; }
        int TrialDays { get; }
        bool IsFeatureEnabled(PixieFeatureenum feature);
        bool IsCodecEnabled(PixieFeatureenum codec, bool silent);
        bool UnlockCreativeElement(Guid engGUID, Guid fxGUID, Guid uiGUID);
        bool ShowPixieDialog(PixieDialogType dialog);
        event Action<bool> PixieDialogClosed;
    }
}
