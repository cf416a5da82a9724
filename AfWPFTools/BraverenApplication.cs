/*
 * Application base class that, at startup, creates a Settings object from a per-user and a
 * machine-wide Settings.xml path, publishes it as ISettings through PublicInterface, and saves it
 * on exit. The path properties build folders from the entry assembly's company and product
 * attributes, and they create those folders when they read them. The static metadata properties
 * return null when the entry assembly lacks the matching attribute.
 */
using System;
using System.Windows;
using System.Reflection;
using System.IO;


namespace Braveren.AppFramework.WPF
{
    public class BraverenApplication : System.Windows.Application
    {
        #region Members

        private Settings m_Settings = null;

        #endregion

        #region Properties

        public static Version ProductFileVersion
        {
            get
            {
                
                // new Version throws FormatException when the attribute's string is not in version
                // form.
                AssemblyFileVersionAttribute attrVersion = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                if (attrVersion != null)
                    return new Version(attrVersion.Version);
                else
                    return null;
            }
        }

        public static string ProductName
        {
            get
            {
                AssemblyProductAttribute attrProduct = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
                if (attrProduct != null)
                    return attrProduct.Product;
                else
                    return null;
            }
        }

        public static string CompanyName
        {
            get
            {
                AssemblyCompanyAttribute attrCompany = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                if (attrCompany != null)
                    return attrCompany.Company;
                else
                    return null;
            }
        }

        public static string ProductCopyright
        {
            get
            {
                AssemblyCopyrightAttribute attrCopyrights = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
                if (attrCopyrights != null)
                    return attrCopyrights.Copyright;
                else
                    return null;
            }
        }

        /// <summary>
        /// Builds the path from LocalApplicationData, then the company folder, then the product
        /// folder, leaving out any segment whose name is null or empty, and it creates the folder
        /// on any read where it is missing. Example: with both attributes missing, the result is
        /// the bare LocalApplicationData folder.
        /// </summary>
        public static string LocalUserDataPath
        {
            get
            {
                string localUserDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);                
                if (!string.IsNullOrEmpty(CompanyName))
                    localUserDataPath = System.IO.Path.Combine(localUserDataPath, CompanyName);
                if (!string.IsNullOrEmpty(ProductName))
                    localUserDataPath = System.IO.Path.Combine(localUserDataPath, ProductName);

                if (!System.IO.Directory.Exists(localUserDataPath))
                    System.IO.Directory.CreateDirectory(localUserDataPath);

                return localUserDataPath;
            }
        }
        /// <summary>
        /// Same layout as LocalUserDataPath, but rooted at CommonApplicationData, which all users
        /// share.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string appDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!string.IsNullOrEmpty(CompanyName))
                    appDataPath = System.IO.Path.Combine(appDataPath, CompanyName);
                if (!string.IsNullOrEmpty(ProductName))
                    appDataPath = System.IO.Path.Combine(appDataPath, ProductName);

                if (!System.IO.Directory.Exists(appDataPath))
                    System.IO.Directory.CreateDirectory(appDataPath);

                return appDataPath;
            }
        }

        /// <summary>
        /// Reading this path also creates its folder, through LocalUserDataPath.
        /// </summary>
        public static string DefaultLocalUserSettingsPath
        {
            get { return System.IO.Path.Combine(LocalUserDataPath, "Settings.xml"); }
        }

        public static string DefaultAppSettingsPath
        {
            get { return System.IO.Path.Combine(AppDataPath, "Settings.xml"); }
        }

        // application startup path.
        public string StartupPath
        {
            get { return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);}
        }

        #endregion

        #region Overriden members

        protected override void OnStartup(StartupEventArgs e)
        {
            // Both settings folders are created here as a side effect of the path properties.
            // Publishing happens before base.OnStartup raises the Startup event, so Startup
            // handlers can already obtain ISettings.
            m_Settings = new Settings(DefaultLocalUserSettingsPath, DefaultAppSettingsPath);
            m_Settings.IsAutoSave = false;
            PublicInterface.Publish<ISettings>(m_Settings);

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // m_Settings stays null if OnStartup never ran; with auto save turned off, the
            // settings are written here once.
            if (m_Settings != null)
                m_Settings.Save();
            
            base.OnExit(e);
        }

        #endregion
    }
}
