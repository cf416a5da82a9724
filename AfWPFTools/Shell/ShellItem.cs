/*
 * Wraps a shell item identifier (PIDL) so it can be bound in WPF. The display name and path are
 * read straight from the PIDL. Icons are fetched from ShellAPI on first access and cached, and
 * items sort by display name. Disposal, whether explicit or from the finalizer, releases the PIDL
 * once and then clears the field.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF.Shell
{
    public class ShellItem : DependencyObject, IDisposable, IComparable, INotifyPropertyChanged
    {
        #region Public Events
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        #region Private Members
        PIDL m_PIDL;
        ImageSource? m_SmallIcon = null;
        ImageSource? m_LargeIcon = null;
        bool m_Disposed = false;
        #endregion

        #region Constructors
        /// <summary>
        /// A raw handle is wrapped in a new PIDL, created with false as its second argument, before
        /// the main constructor runs.
        /// </summary>
        public ShellItem(nint pidl) : this(new PIDL(pidl, false))
        {
        }

        public ShellItem(PIDL pidl)
        {
            m_PIDL = pidl;
            // Init runs during construction, so a subclass override runs before that subclass's
            // own constructor body.
            Init();
        }

        public ShellItem(string path) : this(new PIDL(path))
        {
        }

        ~ShellItem()
        {
            ((IDisposable)this).Dispose();
        }
        #endregion

        #region Protected Methods

        protected virtual void Init()
        {

        }

        #endregion

        #region Public Properties

        public string DisplayName
        {
            get
            {
                return m_PIDL.DisplayName;
            }
        }

        public string? Path
        {
            get
            {
                return m_PIDL.Path;
            }
        }

        public PIDL PIDL
        {
            get
            {
                return m_PIDL;
            }
        }

        public ImageSource? SmallIcon
        {
            get
            {
                // The cache is keyed on null, so if GetIcon returns null, the next read calls it
                // again.
                if (m_SmallIcon == null)
                {
                    m_SmallIcon = ShellAPI.GetIcon(m_PIDL.Path!, false);
                }
                return m_SmallIcon;
            }
        }

        public ImageSource? LargeIcon
        {
            get
            {
                if (m_LargeIcon == null)
                {
                    m_LargeIcon = ShellAPI.GetIcon(m_PIDL.Path!, true);
                }
                return m_LargeIcon;
            }
        }
        #endregion

        #region Protected Methods

        void IDisposable.Dispose()
        {
            // The flag makes repeated Dispose calls do nothing. SuppressFinalize keeps the
            // finalizer from running again after an explicit dispose.
            if (m_Disposed == false)
            {
                m_Disposed = true;
                DisposeShellItem();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Overrides can release further resources. The PIDL is disposed and its field set to null,
        /// so it is released only once.
        /// </summary>
        protected virtual void DisposeShellItem()
        {
            if (m_PIDL != null)
            {
                m_PIDL.Dispose();
                m_PIDL = null!;
            }
        }


        public int CompareTo(object obj)
        {
            ShellItem? other = obj as ShellItem;
            // A null argument or one that is not a ShellItem returns 1, so this item sorts after
            // it.
            if (other == null)
            {
                return 1;
            }
            // Ordering ignores case under the current culture; for example, "docs" and "Docs"
            // compare as 0.
            return string.Compare(DisplayName, other.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
