/*
 * View that hosts PixieHandlerControl and handles its two events by clearing the model's PixieList
 * or running a registration attempt. Setting Model stores the typed model and makes it the
 * control's data context, and Shutdown detaches both handlers.
 */
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.Pixie;

namespace Braveren.NGStudio.ElromexTools
{
    public class PixieHandlerMainView : View
    {
        private PixieHandlerControl _userControl;
        private PixieHandlerMainModel _model;

        #region Constructor
        
        public PixieHandlerMainView()
        {
            _userControl            = new PixieHandlerControl();
            _userControl.ClearErrors  += OnClearPixie;
            _userControl.CallRegister += OnRegisterPixie;
        }

        #endregion

        #region Events

        public void OnClearPixie()
        {
            // _model is set only by the Model setter, so a PixieHandlerMainModel must be assigned
            // before the clear button is used.
            _model.PixieList.Clear();
        }

        public void OnRegisterPixie()
        {
            CPixie pixie = new CPixie();
            pixie.PixieInit();

            string strPixieID="";
            // Register runs only when a product ID was obtained, while PixieFree is called in
            // either case.
            if (pixie.GetProductID(ref strPixieID))
            {
                pixie.Register();
            }

            pixie.PixieFree();
        }
        #endregion

        #region MV Overrides

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override string ViewName
        {
            get { return "Pixie Handler View"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;

                _model = value as PixieHandlerMainModel;

                _userControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            _userControl.ClearErrors  -= OnClearPixie;
            _userControl.CallRegister -= OnRegisterPixie;

            base.Shutdown();
        }

        #endregion
    }
}
