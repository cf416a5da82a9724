/*
 * Holds a bindable list of report entries, each a report type plus the text of a reported value.
 */
using System;
using System.Collections.ObjectModel;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.ElromexTools
{
    public class PixieHandlerMainModel : Model
    {
        public class PixieEntry
        {
            public PixieReportType Type { get; set; }
            public string Value { get; set; }
        }

        public ObservableCollection<PixieEntry> PixieList
        {
            get { return _PixieList; }
        }

        // Methods
        public void Report( PixieReportType type, object value )
        {
            // Each reported value is stored as its ToString() at report time, so a null value
            // throws NullReferenceException. A PixieList property change is raised on top of the
            // collection's own change notification.
            PixieEntry myEntry      = new PixieEntry();
            myEntry.Type            = type;
            myEntry.Value           = value.ToString();
            PixieList.Add( myEntry );

            OnPropertyChanged( "PixieList" );
        }

        private ObservableCollection<PixieEntry> _PixieList = new ObservableCollection<PixieEntry>();

    }
}
