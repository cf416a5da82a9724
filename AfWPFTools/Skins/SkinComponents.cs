/*
 * Loads skins into a WPF application by merging resource dictionaries built from package
 * assemblies. Packages list skins by ID together with the names of their resource dictionary types
 * and are added to Skin.Packages. On first use, SkinInfo.Merge folds them into per-skin lists of
 * resource references, joining skins that share an ID across packages. Selecting a skin index then
 * creates, by reflection, each dictionary of the new skin not yet in
 * Application.Current.Resources.MergedDictionaries, and removes the old skin's dictionaries the
 * new one does not use. The merge happens once, so packages added after it are not seen.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// A resource dictionary carrying a settable Name, empty until set.
    /// </summary>
    public class SkinResourceDictionary : ResourceDictionary
    {
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name = string.Empty;

    }
    
    public class ResourceList : List<string>
    {
    }

    /// <summary>
    /// One skin as a package declares it: its display name, the ID that joins it with same-ID skins
    /// of other packages, and the type names of its resource dictionaries, resolved inside the
    /// package's namespace.
    /// </summary>
    public class PackageSkinInfo
    {
        public string SkinName
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name;

        [Localizability(LocalizationCategory.NeverLocalize)]
        public string SkinID
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _id;

        public ResourceList ResourceTypes
        {
            get { return _resourceTypes; }
        }
        private ResourceList _resourceTypes = new ResourceList();

    }

    

    /// <summary>
    /// Describes a package assembly: where its resource types live (assembly name and namespace),
    /// the skins it offers, and an optional test control type name; a null TestControlType means
    /// the package adds no control to SkinTestControls.
    /// </summary>
    public class PackageInfo
    {
        public string PackageName
        {
            get { return _packageName; }
            set { _packageName = value; }
        }
        private string _packageID;
        private string _packageName;

        /// <summary>
        /// Passed to Assembly.Load and also matched as a prefix of loaded types' Assembly.FullName,
        /// so a simple assembly name serves both uses.
        /// </summary>
        public string PackageAssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }
        
        private string _assemblyName;

        public string PackageNameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }

        private string _nameSpace;

        [Localizability(LocalizationCategory.NeverLocalize)]
        public string PackageID
        {
            get { return _packageID; }
            set { _packageID = value; }
        }
        public List<PackageSkinInfo> Skins
        {
            get { return _skins; }
        }

        private List<PackageSkinInfo> _skins = new List<PackageSkinInfo>();

        public string TestControlType
        {
            get { return _testControlType; }
            set { _testControlType = value; }
        }
        private string _testControlType = null;
    }

    public class PackageInfoList : List<PackageInfo>
    {
    }

    public class ResourceReferenceList : List<ResourceReference>
    {
        public void Add(string assemblyName, string nameSpace, string resourceTypeName)
        {
            ResourceReference newItem = new ResourceReference();
            newItem.AssemblyName = assemblyName;
            newItem.Namespace = nameSpace;
            newItem.ResourceTypeName = resourceTypeName;

            base.Add(newItem);
        }

        /// <summary>
        /// Replaces an equal entry in place or appends; equality is whatever List.IndexOf uses for
        /// ResourceReference, that is its Equals.
        /// </summary>
        public void OverwriteOrAdd(string assemblyName, string nameSpace, string resourceTypeName)
        {
            ResourceReference newItem = new ResourceReference();
            newItem.AssemblyName = assemblyName;
            newItem.Namespace = nameSpace;
            newItem.ResourceTypeName = resourceTypeName;

            int index = IndexOf(newItem);
            if (index < 0)
                base.Add(newItem);
            else
                this[index] = newItem;
        }
    }

    /// <summary>
    /// Flattened view of all packages' skins. _names, _ids and _resourceReferences are parallel
    /// lists: position i in each describes the same skin, so they must only grow or be cleared
    /// together. _packageNames is separate and keeps one entry per package, duplicates included.
    /// </summary>
    public class SkinInfo
    {
        private const int RESDEBUG_USER = 800;
        private const int RESDEBUG_LEVEL = 0;

        public ObservableCollection<string> SkinNames
        {
            get { return _names; }
        }

        public ObservableCollection<string> PackageNames
        {
            get { return _packageNames; }
        }

        public List<ResourceReferenceList> ResourceReferences
        {
            get { return _resourceReferences; }
        }

        public int Count
        {
            get { return SkinNames.Count; }
        }

        private ObservableCollection<string> _packageNames = new ObservableCollection<string>();
        private ObservableCollection<string> _names = new ObservableCollection<string>();
        private List<string> _ids = new List<string>();
        private List<ResourceReferenceList> _resourceReferences = new List<ResourceReferenceList>();

        private void Clear()
        {
            ResDebug.wPrintf(RESDEBUG_USER,
                             RESDEBUG_LEVEL,
                             "SkinInfo: Clear() \n");
            _packageNames.Clear();
            _names.Clear();
            _resourceReferences.Clear();
            _ids.Clear();
        }

        /// <summary>
        /// Linear search with string equality; returns -1 when the ID is absent, and a null ID
        /// matches an earlier stored null ID.
        /// </summary>
        private int findIDIndex(string id)
        {
            return (_ids.FindIndex(delegate(string searchid) { return searchid == id; }));
        }

        /// <summary>
        /// Rebuilds from scratch on every call, and package order matters. Example: package A
        /// declares ID dark with types X and Y, and package B declares dark with Z. The result is
        /// one skin at index 0, named as in B, with references A.X, A.Y and B.Z.
        /// </summary>
        public void Merge(PackageInfoList packets)
        {
            Clear();
            ResDebug.wPrintf(RESDEBUG_USER,
                             RESDEBUG_LEVEL,
                             "SkinInfo: Merge \n");

            foreach (PackageInfo packet in packets)
            {
                PackageNames.Add(packet.PackageName);

                ResDebug.wPrintf(RESDEBUG_USER,
                                 RESDEBUG_LEVEL,
                                 string.Format("Merge Package: Name: {0}, from Assembly: {1}\n", 
                                               packet.PackageName, packet.PackageAssemblyName)); 
                foreach (PackageSkinInfo skinInfo in packet.Skins)
                {
                    int index = findIDIndex(skinInfo.SkinID);
                    // New ID: append to all three parallel lists at the same position.
                    if (index < 0)
                    {
                        _names.Add(skinInfo.SkinName);
                        _ids.Add(skinInfo.SkinID);
                        ResDebug.wPrintf(RESDEBUG_USER,
                                         RESDEBUG_LEVEL,
                                         string.Format("Add Name: {0}, ID: {1}\n",
                                                       skinInfo.SkinName, skinInfo.SkinID));
                        
                        ResourceReferenceList refList = new ResourceReferenceList();
                        foreach (string name in skinInfo.ResourceTypes)
                        {
                            refList.Add(packet.PackageAssemblyName, packet.PackageNameSpace, name );
                        }
                        _resourceReferences.Add(refList);
                    }
                    else
                    {
                        // Known ID: the skin keeps its index, so its position is fixed by the
                        // first package declaring it, while the later package's name wins.
                        ResDebug.wPrintf(RESDEBUG_USER,
                                       RESDEBUG_LEVEL,
                                       string.Format("Merge Name: {0}, ID: {1}\n",
                                                     skinInfo.SkinName, skinInfo.SkinID));
                        _names[index] = skinInfo.SkinName;

                        foreach (string name in skinInfo.ResourceTypes)
                        {
                            _resourceReferences[index].OverwriteOrAdd(packet.PackageAssemblyName, packet.PackageNameSpace, name);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the single Skin on the first Activate and ignores later calls; the static field
    /// keeps that instance alive.
    /// </summary>
    public static class SkinActivator
    {
        public static void Activate()
        {
            if (_skin == null)
                _skin = new Skin();
        }

        private static Skin _skin = null;
    }

    public class Skin : ISkin
    {
        private const int RESDEBUG_USER = 800;
        private const int RESDEBUG_LEVEL = 0;
        private const int RESDEBUG_LEVEL_RESULT = 1;

        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isMerged = false;
        /// <summary>
        /// -1 means no skin has been loaded yet.
        /// </summary>
        private int _skinIndex = -1;
        /// <summary>
        /// Public field behind Packages; packages must be added here before the first merge to be
        /// seen.
        /// </summary>
        public PackageInfoList _packageList = new PackageInfoList();
        private SkinInfo _skinInfo = new SkinInfo();
        private SkinTestWindow _skinTestWindow;

        /// <summary>
        /// Needs Application.Current. It empties the application's merged dictionaries, so skin
        /// loading starts from none, then publishes this instance as ISkin, which is how
        /// SkinTestControls finds it.
        /// </summary>
        public Skin()
        {
            ResDebug.wPrintf(RESDEBUG_USER,
                             RESDEBUG_LEVEL,
                             "Skin: Skin() \n");

            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
            PublicInterface.Publish<ISkin>(this);
        }

        #region IPublicInterface Members

        public string Description
        {
            get { return "Skin"; }
        }

        #endregion

        #region ISkin Members

        /// <summary>
        /// Reading triggers the one-time merge and, on that first merge, the selection of skin 0.
        /// </summary>
        public ObservableCollection<string> PackageNames
        {
            get
            {
                Merge();
                return _skinInfo.PackageNames;
            }
        }

        public ObservableCollection<string> SkinNames
        {
            get
            {
                Merge();
                return _skinInfo.SkinNames;
            }
        }

        /// <summary>
        /// Returns the live list without merging.
        /// </summary>
        public PackageInfoList Packages
        {
            get 
            {
                return _packageList;
            }
        }

        public int SkinIndex
        {
            get
            {
                Merge();
                return _skinIndex;
            }
            // Merges directly instead of calling Merge(), so the first set selects the requested
            // skin without loading skin 0 first.
            set
            {
                if (_isMerged == false)
                {
                    _skinInfo.Merge(Packages);
                    _isMerged = true;
                }

                // Out-of-range, negative or unchanged values are ignored without notification:
                // with three skins, setting 3 or -1 does nothing. New dictionaries are added
                // before old ones are removed, and UnLoadSkin skips references the new skin also
                // has, so shared dictionaries stay loaded across the switch.
                if (value != _skinIndex && value < _skinInfo.Count && value >= 0)
                {
                    LoadSkin(value);
                    if (_skinIndex > -1)
                        UnLoadSkin(value, _skinIndex);
                    _skinIndex = value;

                    ResDebug.wPrintf(RESDEBUG_USER,
                                     RESDEBUG_LEVEL_RESULT,
                                     string.Format("----------- Application.Current.Resources.MergedDictionaries: {0} \n", 
                                                    System.Windows.Application.Current.Resources.MergedDictionaries.Count));
                    foreach (ResourceDictionary dict in System.Windows.Application.Current.Resources.MergedDictionaries)
                    {
                        ResDebug.wPrintf(RESDEBUG_USER,
                                         RESDEBUG_LEVEL_RESULT,
                                         string.Format("ResourceDictionary: {0} \n",
                                         dict.GetType().ToString()));
                    }
                    OnPropertyChanged("SkinIndex");
                }
            }
        }

        /// <summary>
        /// With no skins, SkinIndex = 0 fails the range check and the index stays -1.
        /// </summary>
        public void Merge()
        {
            if (_isMerged == false)
            {
                _skinInfo.Merge(Packages);
                _isMerged = true;
                SkinIndex = 0;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Uses the same list equality as OverwriteOrAdd.
        /// </summary>
        private bool isResInSkin(ResourceReference resReference, int skinIndex)
        {
            return _skinInfo.ResourceReferences[skinIndex].IndexOf(resReference) >= 0;
        }

        private bool isResLoaded(ResourceReference resReference)
        {
            foreach (object dict in System.Windows.Application.Current.Resources.MergedDictionaries)
            {
                if (IsReferenced(resReference, dict.GetType()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A loaded dictionary matches a reference by its runtime type: equal namespace and type
        /// name, and an assembly full name beginning with the reference's assembly name, such as
        /// Pkg against Pkg, Version=..., Culture=....
        /// </summary>
        private bool IsReferenced(ResourceReference reference, Type type)
        {
            return ( (type.Namespace == reference.Namespace) &&
                     (type.Assembly.FullName.StartsWith(reference.AssemblyName)) &&
                     (type.Name == reference.ResourceTypeName));
        }

        /// <summary>
        /// Removes at most one dictionary per old reference, and only for references the new skin
        /// lacks.
        /// </summary>
        private void UnLoadSkin(int newIndex, int oldIndex)
        {
            foreach (ResourceReference name in _skinInfo.ResourceReferences[oldIndex])
            {
                if (!isResInSkin(name, newIndex))
                {
                    foreach (ResourceDictionary dict in System.Windows.Application.Current.Resources.MergedDictionaries)
                    {
                        if (IsReferenced(name, dict.GetType()))
                        {
                            ResDebug.wPrintf(RESDEBUG_USER,
                                         RESDEBUG_LEVEL,
                                         string.Format("Skin: UnLoadSkin NewIndex: {0},OldIndex: {1}, Assembly: {2}, RessourceTypeName: {3} \n",
                                         newIndex, oldIndex, name.AssemblyName,
                                         name.ResourceTypeName));
                            System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
                            // Leaving the loop right after Remove is required: continuing to
                            // enumerate MergedDictionaries after changing it would throw.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each reference not already loaded is resolved as Namespace.ResourceTypeName in its
        /// assembly. The type needs a public parameterless constructor, must derive from
        /// ResourceDictionary and must expose a public InitializeComponent, called by reflection to
        /// fill the dictionary before it is added. Any failure throws out of the SkinIndex setter,
        /// leaving dictionaries added earlier in this loop in place and _skinIndex unchanged.
        /// </summary>
        private void LoadSkin(int index)
        {
            foreach (ResourceReference name in _skinInfo.ResourceReferences[index])
            {
                if (!isResLoaded(name))
                {
                    Assembly packetAssembly = Assembly.Load(name.AssemblyName);
                    if (packetAssembly == null)
                        throw new Exception("Can't find Package Assembly with name: " + name.AssemblyName);
                    string fullTypeName = name.Namespace + "." + name.ResourceTypeName;
                    Type packetType = packetAssembly.GetType(fullTypeName);
                    if (packetType == null)
                        throw new Exception("Can't find Resource with name " + fullTypeName + " in Assembly " + name.AssemblyName);

                    ResourceDictionary resource;
                    resource = (ResourceDictionary)Activator.CreateInstance(packetType);
                    packetType.GetMethod("InitializeComponent").Invoke(resource, null);
                    ResDebug.wPrintf(RESDEBUG_USER,
                                     RESDEBUG_LEVEL,
                                     string.Format("Skin: LoadSkin Nr:{0}, Assembly: {1}, RessourceTypeName: {2} \n",
                                     index, name.AssemblyName, name.ResourceTypeName));

                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(resource);
                }
            }
        }

        /// <summary>
        /// True while a test window exists. Setting true creates and shows one bound to this Skin;
        /// setting false closes it and drops the reference. SkinTestWindow sets this to false when
        /// it closes, so the flag also follows a window closed by the user.
        /// </summary>
        public bool ShowTestWindow
        {
            get { return (_skinTestWindow != null); }
            set
            {
                if (value != ShowTestWindow)
                {
                    if (value)
                    {
                        _skinTestWindow = new SkinTestWindow(this);
                        _skinTestWindow.DataContext = this;
                        _skinTestWindow.Show();
                    }
                    else
                    {
                        _skinTestWindow.Close();
                        _skinTestWindow = null;
                    }
                    OnPropertyChanged("ShowTestWindow");
                }
            }
        }
        #endregion
    }
}
