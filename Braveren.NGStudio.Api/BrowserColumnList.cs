namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Collection of BrowserColumn in the model
    /// </summary>
    public class BrowserColumnList : System.Collections.ObjectModel.ObservableCollection<IBrowserColumnModel>
    {
        public BrowserColumnList()
        {
        }
    }
}
