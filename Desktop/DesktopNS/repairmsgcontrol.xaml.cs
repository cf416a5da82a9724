using System;
using System.Windows;
using System.Windows.Data;
using Braveren.NGStudio.ElromexTools;

namespace DesktopNS
{
    /// <summary>
    /// Interaction the message with if the project is lost reference with the media
    /// Logic of this class is that we have to show this window only once, when necessarily
    /// Otherwise it can be duplicated
    /// </summary>
    public partial class RepairMsgControl
    {
        #region Public Properties

        /// <summary>
        /// The file name that will show
        /// </summary>
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Contain name of project that trying to open currently
        /// </summary>
        public string OpeningProjectName
        {
            get { return (string)GetValue(OpeningProjectNameProperty); }
            set { SetValue(OpeningProjectNameProperty, value); }
        }

        /// <summary>
        /// We've got 2 scenario here: 
        /// 1. When open project or bin from another project - IsOpeningFromProject = true;
        /// 2. When open ordinary file - IsOpeningFromProject = false;
        /// </summary>
        public bool IsOpeningFromProject
        {
            get { return (bool)GetValue(IsOpeningFromProjectProperty); }
            set { SetValue(IsOpeningFromProjectProperty, value); }
        }
        
        
        /// <summary>
        /// We've got 2 result in here: 
        /// 1. If option IsOpeningFromProject on first time true
        ///     1.1. When click on repair we go to package tool, project wont be loaded and dialog will disappear
        ///     1.2. When click on continue opening. We will load project after the dialog will disappear.
        /// 2. If option IsOpeningFromProject     on first time false
        ///     2.1. When click on repair we go to package tool, project wont be loaded and dialog will disappear
        ///     2.2. When click on continue           we return Result = QuestionResult.Continue, project will be loaded and dialog will disappear
       /// </summary>
        public QuestionResult Result
        {
            get { return (QuestionResult)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }
        #endregion

        #region DependencyPropertyRegistration

        /// <summary>
        /// FileName property registration
        /// </summary>
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof (string), typeof (RepairMsgControl));

        /// <summary>
        /// IsOpeningFromProject property registration
        /// </summary>
        public static readonly DependencyProperty OpeningProjectNameProperty =
            DependencyProperty.Register("OpeningProjectName", typeof(string), typeof(RepairMsgControl));

        /// <summary>
        /// IsOpeningFromProject property registration
        /// </summary>
        public static readonly DependencyProperty IsOpeningFromProjectProperty =
            DependencyProperty.Register("IsOpeningFromProject", typeof(bool), typeof(RepairMsgControl));

        /// <summary>
        /// ResultProperty registration
        /// </summary>
        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(QuestionResult), typeof(RepairMsgControl), new UIPropertyMetadata(QuestionResult.None));
        #endregion
        #region Ctor
        /// <summary>
        /// Constructor of RepairMsgControl
        /// </summary>
        /// <param name="fileName">FileName</param>
        public RepairMsgControl(string fileName)
        {
            // An empty name is rejected as well as null, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName is null or empty");
            }

            InitializeComponent();
            // Binding the control to itself lets the XAML bind straight to FileName and the other
            // properties.
            DataContext = this;
            // The registered default is None. The constructor always replaces it, so a dialog
            // never starts with no answer.
            Result = QuestionResult.Continue;
            FileName = fileName;
            // This counts as opening from another project only when both names are known and
            // differ, ignoring case with the invariant culture. In that case the default answer
            // becomes ContinueOpening instead of Continue.
            if (!string.IsNullOrEmpty(EditorHelper.OpeningProjectName)
                && !string.IsNullOrEmpty(EditorHelper.LastEditedProject)
                && !string.Equals(EditorHelper.OpeningProjectName, EditorHelper.LastEditedProject, StringComparison.InvariantCultureIgnoreCase))
            {
                IsOpeningFromProject = true;
                OpeningProjectName = EditorHelper.OpeningProjectName;
                Result = QuestionResult.ContinueOpening;
            }
        }
        #endregion
    }
    #region IsCheckedConverter
    /// <summary>
    /// Maps Result to a checked state per option. The converter parameter names the option that a
    /// control stands for.
    /// </summary>
    public class IsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a QuestionResult counts as None, and None never shows as
            // checked.
            var currentResult = value is QuestionResult ? (QuestionResult)value : QuestionResult.None;
            var staticResult = parameter is QuestionResult ? (QuestionResult)parameter : QuestionResult.None;
            if ((currentResult == staticResult) && (currentResult != QuestionResult.None))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A checked control yields its parameter as the new Result. Unchecked, null or non-bool
        /// input yields None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isChecked = value as bool?;

            if (isChecked != null && isChecked.Value)
            {
                return (parameter is QuestionResult) ? (QuestionResult)parameter : QuestionResult.None;
            }
            return QuestionResult.None;
        }
    }
    #endregion
}
