namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// Starts the skin system and gives it the program's two skin packages: the default package
    /// and the Elromex package. A package offers one skin per skin dictionary it holds: the
    /// default package the skin of SkinDefault, the Elromex package none.
    /// Publishes ISkin and the packages, and loads skin 0 at once, because the extenders look
    /// skin resources up as they initialise. The Skin clears the application's merged
    /// dictionaries, so this extender starts before any other; the framework's own strings are
    /// merged after the skin.
    /// </summary>
    public class SkinPackagesRegistration : ExtenderRegistration
    {
        private static string[] dependon = new string[0];

        private static string[] publish = new string[] { "ISkin", "ISkinPackageDefault", "ISkinPackageElromex" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            SkinActivator.Activate();
            ISkin skin = PublicInterface.Get<ISkin>();
            skin.Packages.Add(CreatePackage("Default", "SkinPackageDefault", "SkinDefault"));
            skin.Packages.Add(CreatePackage("Elromex", "SkinPackageElromex", null));
            skin.Merge();
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary
            {
                Source = new System.Uri("pack://application:,,,/AfWPFTools;component/Strings.xaml", System.UriKind.Absolute)
            });
            return Error.NoError;
        }

        private static PackageInfo CreatePackage(string name, string id, string resourceType)
        {
            PackageInfo package = new PackageInfo();
            package.PackageName = name;
            package.PackageID = id;
            package.PackageAssemblyName = typeof(SkinDefault).Assembly.GetName().Name;
            package.PackageNameSpace = typeof(SkinDefault).Namespace;
            if (resourceType != null)
            {
                PackageSkinInfo skinInfo = new PackageSkinInfo();
                skinInfo.SkinID = name;
                skinInfo.SkinName = name;
                skinInfo.ResourceTypes.Add(resourceType);
                package.Skins.Add(skinInfo);
            }
            return package;
        }
    }
}
