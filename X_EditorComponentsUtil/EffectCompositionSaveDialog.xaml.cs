/*
 * Modal dialog that asks for the name under which an effect composition model is saved. RunDialog
 * binds the dialog to the model and prefills a suggested name. Ok_Click validates the typed name,
 * asks before overwriting and writes it into model.Name. Saving under that name happens only after
 * the dialog closes with true.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using System.IO;
namespace Braveren.NGStudio.EditorComponents.Util
{
    public partial class EffectCompositionSaveDialog : BraverenWindow
    {
        public EffectCompositionSaveDialog()
        {
            InitializeComponent();
        }

        public static bool RunDialog(EffectCompositionModel model)
        {
            // Without a model nothing is shown and the result is false.
            if (model == null)
                return false;

            var dlg = new EffectCompositionSaveDialog()
                          {
                              Owner = Application.Current.MainWindow,
                              DataContext = model
                          };

            // Builds the suggested name by dropping the extension, then everything from the first
            // dot on; for example "glow.v2.xml" becomes "glow.v2" and then "glow", while a name
            // whose only dot is its first character is kept.
            string name = model.PrepareFileName("",false);
            name = Path.GetFileNameWithoutExtension(name);
            if (name.IndexOf('.') > 0) 
                name = name.Remove(name.IndexOf('.'));

            // The suggestion goes to InfoText, while Ok_Click reads only tbName.Text.
            dlg.tbName.InfoText = name;
            var res = dlg.ShowDialog();

            // True only if the user confirmed and Save succeeded; Save uses the name that Ok_Click
            // stored in the model.
            return res.HasValue && res.Value && model.Save(model.Name);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as EffectCompositionModel;

            if (model != null)
            {
                //check for chars in invalid-list
                var invalids = Path.GetInvalidFileNameChars();
                // Empty or whitespace-only names skip this check and go on to the existence test.
                if (!string.IsNullOrWhiteSpace(tbName.Text) && invalids != null &&
                    tbName.Text.IndexOfAny(invalids) != -1)
                {
                    // English defaults, replaced by application resources when those keys exist.
                    string caption = "Error", message = "The name of an Effect Collection may not contain the following characers: {0}";
                    if (
                        Application.Current.Resources.Contains(
                            "Braveren.NGStudio.EditorComponents.Util.EffectCompostion.Error"))
                        caption =
                            Application.Current.Resources["Braveren.NGStudio.EditorComponents.Util.EffectCompostion.Error"]
                            as string;
                    if (
                        Application.Current.Resources.Contains(
                            "Braveren.NGStudio.EditorComponents.Util.EffectCompostion.InvalidName"))
                        message =
                            Application.Current.Resources[
                                "Braveren.NGStudio.EditorComponents.Util.EffectCompostion.InvalidName"] as string;

                    string invalidList = "";
                    foreach (char c in invalids)
                    {
                        // Codes up to 32, which are the control characters and space, are left out
                        // of the listed characters.
                        if (c > 32) invalidList += c + " ";
                    }
                    message = string.Format(message,invalidList);                    
                    
                    BraverenMessageBox.Show(message,
                                caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                //check  if pattch does/does not exists and ordinary messagebox
                if (model.NameExists(tbName.Text))
                {
                    string caption = "Warning",message = "The Effect Collection {0} already exists. Do you want to overwrite it?";
                    if (
                        Application.Current.Resources.Contains(
                            "Braveren.NGStudio.EditorComponents.Util.EffectCompostion.Warning"))
                        caption =
                            Application.Current.Resources["Braveren.NGStudio.EditorComponents.Util.EffectCompostion.Warning"]
                            as string;                    
                    if (
                        Application.Current.Resources.Contains(
                            "Braveren.NGStudio.EditorComponents.Util.EffectCompostion.FileExists"))
                        message =
                            Application.Current.Resources["Braveren.NGStudio.EditorComponents.Util.EffectCompostion.FileExists"]
                            as string;

                    message = string.Format(message, tbName.Text);                    
                    
                    if (BraverenMessageBox.Show(message,
                                        caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                            == MessageBoxResult.No) return;
                }
                
                // The name reaches the model only after both checks pass.
                model.Name = tbName.Text;
            }
            // Also closes with true when the DataContext is not a model, in which case no
            // validation runs.
            DialogResult = true;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }        
    }
}
