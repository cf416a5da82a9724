using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// The skins of the application: the packages add their skins to Packages, and setting
    /// SkinIndex swaps the resource dictionaries of the chosen skin into the application.
    /// </summary>
    public interface ISkin : IPublicInterface, INotifyPropertyChanged
    {
        ObservableCollection<string> PackageNames { get; }
        ObservableCollection<string> SkinNames { get; }
        PackageInfoList Packages { get; }
        int SkinIndex { get; set; }
        void Merge();
        bool ShowTestWindow { get; set; }
    }

    /// <summary>
    /// The colours and font sizes of the colour theme, for bindings.
    /// </summary>
    public interface IColorThemeManager : IPublicInterface, INotifyPropertyChanged
    {
    }

    /// <summary>
    /// Names a resource dictionary type of a skin package. Two references are equal when all three
    /// names are.
    /// </summary>
    public class ResourceReference
    {
        public string AssemblyName { get; set; }
        public string Namespace { get; set; }
        public string ResourceTypeName { get; set; }

        public override bool Equals(object obj)
        {
            ResourceReference other = obj as ResourceReference;
            return other != null && other.AssemblyName == AssemblyName && other.Namespace == Namespace && other.ResourceTypeName == ResourceTypeName;
        }

        public override int GetHashCode()
        {
            return (AssemblyName + "|" + Namespace + "|" + ResourceTypeName).GetHashCode();
        }
    }
}
