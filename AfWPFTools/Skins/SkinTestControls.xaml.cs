/*
 * Shows each package's own test control, stacked in package order, and brings a package's control
 * into view when the list selection changes. It finds the Skin through PublicInterface.Get<ISkin>
 * and uses it as DataContext; if none is published, the stack stays empty and selection does
 * nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Braveren.AppFramework.WPF.Skins
{
    public partial class SkinTestControls : UserControl
    {
        private ISkin _skin;

        public SkinTestControls()
        {
        	// Fetched before InitializeComponent so bindings start with the skin as DataContext.
        	_skin = PublicInterface.Get<ISkin>();
            this.DataContext = _skin;
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            if(_skin != null)
            {
                // Every package assembly is loaded even if it names no test control. A missing
                // type throws, and the control must be a UserControl with a public parameterless
                // constructor.
                foreach(PackageInfo info in _skin.Packages)
                {
                    //loading the assembly...
                    Assembly packageAssembly = Assembly.Load(info.PackageAssemblyName);
                    if (packageAssembly == null)
                        throw new Exception("Can't find Package Assembly with name: " + info.PackageAssemblyName);

                    if(info.TestControlType != null)
                    {
                        string fullTypeName = info.PackageNameSpace +"."+ info.TestControlType;
                        Type testControlType = packageAssembly.GetType(fullTypeName);
                        if (testControlType == null)
                            throw new Exception("Can't find TestControl with type: " + fullTypeName);

                        UserControl testControl = (UserControl)Activator.CreateInstance(testControlType);
                        testControlStack.Children.Add(testControl);
                    }
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int newIndex = (sender as ListBox).SelectedIndex;
            // The list selection is a package index; only packages with a TestControlType have a child in the stack.
            if(_skin == null || newIndex < 0)
                return;
            PackageInfo[] packages = _skin.Packages.Cast<PackageInfo>().ToArray();
            if(newIndex >= packages.Length || packages[newIndex].TestControlType == null)
                return;
            // Converts the package index to a stack position by counting earlier packages that
            // added a control: with packages A (control), B (none), C (control), selecting 2 gives
            // child 1.
            newIndex = packages.Take(newIndex).Count(p => p.TestControlType != null);
            if(newIndex >= 0 && newIndex < testControlStack.Children.Count)
            {
                (testControlStack.Children[newIndex] as UserControl).BringIntoView();
            }
        }
    }
}
