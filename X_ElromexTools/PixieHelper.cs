/*
 * Single shared instance that answers feature-enabled queries by name, where the name must parse
 * as a PixieFeatureenum member. Each query goes to an IPixieHandler that is resolved lazily from
 * PublicInterface. RaiseFeaturePropertyChanged lets bound UI read one indexer entry again.
 */
using System;
using System.ComponentModel;
using System.Data;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.Pixie;

namespace Braveren.NGStudio.ElromexTools
{
    public sealed class PixieHelper : IPixieHelper, IPublicInterface, INotifyPropertyChanged
    {
        #region Fields

        private static readonly PixieHelper _instance = new PixieHelper();

        private IPixieHandler _pixie;

        #endregion

        #region Constructor

        private PixieHelper()
        {
        }

        #endregion

        #region Properties

        public static PixieHelper Instance
        {
            get { return _instance; }
        }

        public bool this[string name]
        {
            get
            {
                PixieFeatureenum feature = GetPixieEnum(name);

                // Resolution is retried on every read until a handler is found, and until then
                // every feature reads as disabled.
                if (_pixie == null)
                    _pixie = PublicInterface.Get<IPixieHandler>();

                return _pixie != null && _pixie.IsFeatureEnabled(feature);
            }
        }

        public string Description
        {
            get { return "Pixie Helper"; }
        }

        #endregion

        #region Methods

        private static PixieFeatureenum GetPixieEnum(string name)
        {
            PixieFeatureenum feature;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings. An unknown
            // name throws InvalidExpressionException instead of returning false.
            if (!Enum.TryParse<PixieFeatureenum>(name, out feature))
                throw new InvalidExpressionException(string.Format("Not valid enum name {0}", name));

            return feature;
        }

        public void RaiseFeaturePropertyChanged(string featureEnumName)
        {
            // Called only for its check, so an invalid name throws before any event is raised; the
            // change is then reported under the name "[name]".
            GetPixieEnum(featureEnumName);
            OnPropertyChanged(string.Format("[{0}]", featureEnumName));
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
