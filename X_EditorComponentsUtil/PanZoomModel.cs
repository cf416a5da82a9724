/*
 * View model behind a pan and zoom toolbar: it exposes fit and 100 % commands, a combo-box
 * selection and a toggle state, and forwards size and margin settings to an IPanZoomCalculator
 * obtained from ClassTypeImplementingInterface in the constructor. Choosing a combo item or
 * executing PanZoomCommand runs the command named by the item's Tag and then marks both checked
 * flags true. When the calculator's ZoomFactor changes, IsCheckedAlways is cleared and
 * IsCheckedState is recomputed from whether the calculator is in fit mode at its fit factor.
 * Shutdown detaches from and drops the calculator, after which the forwarding properties return
 * their fallback values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class PanZoomModel : CommandEnabledModel, IPanZoomModel

    {
        IPanZoomCalculator _pnZCal;
        public string Description
        {
            get { return "Pan and Zoom Model"; }
        }

        /// <summary>
        /// Both zoom controls are shown by default; the values are combined as flags.
        /// </summary>
        private PanZoomStates _panZoomState = PanZoomStates.AllVisible;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public PanZoomStates PanZoomState
        {
            get { return _panZoomState; }

            set
            {
                _panZoomState = value;
                OnPropertyChanged("PanZoomState");
            }
        }

        public IPanZoomCalculator PnZCal
        {
            get
            {
                return _pnZCal;
            }

            private set
            {
                _pnZCal = value;
                OnPropertyChanged("PnZCal");
            }
        }

        /// <summary>
        /// Returns Size.Empty and ignores writes when no calculator is held, as after Shutdown.
        /// </summary>
        public Size OriginalContentSize
        {
            get
            {
                if (PnZCal != null)
                    return PnZCal.OriginalContentSize;

                return Size.Empty;
            }

            set
            {
                if (PnZCal != null)
                    PnZCal.OriginalContentSize = value;
            }
        }

        ComboBoxItem _panZoomSelectedItem;
        public ComboBoxItem PanZoomSelectedItem
        {
            get
            {
                return _panZoomSelectedItem;
            }
            // Every assignment, including reselecting the same item, reapplies the selection;
            // assigning null only stores it.
            set
            {
                _panZoomSelectedItem = value;
                ApplySelectedPanZoom();
            }
        }

        bool _isCheckedAlways;
        public bool IsCheckedAlways
        {
            get
            {
                return _isCheckedAlways;
            }
        }

        public bool IsCheckedState
        {
            get
            {
                return (_PanZoomCommand == null) ? false : _PanZoomCommand.State;
            }
            // The assigned value is ignored: any set runs PanZoomCommand, which reapplies the
            // current selection and leaves the state true when an item is selected.
            set
            {
                if (_PanZoomCommand != null)
                    _PanZoomCommand.Execute(null);
            }
        }
        
        public Thickness FitMargin
        {
            get
            {
                if (PnZCal != null)
                    return PnZCal.FitMargin;
                
                // A zero margin is returned when no calculator is held.
                return new Thickness(0);
            }
            set
            {
                if (PnZCal != null)
                    PnZCal.FitMargin = value;
            }
        }
        public PanZoomModel ()
        {
            _ZoomFitToScreenCommand = new ModelCommand(
                    new ModelCommandExecute(ZoomFitToScreenCommandExecute
                ));
            _Zoom1Command = new ModelCommand(
                    new ModelCommandExecute(Zoom1CommandExecute
                ));
            // Starts unchecked; its state is then driven by ApplySelectedPanZoom and by the
            // calculator's ZoomFactor notifications.
            _PanZoomCommand = new StateModelCommand(
                    new ModelCommandExecute (PanZoomCommandExecute
                    ), new ModelCommandCanExecute(PanZoomCommandCanExecute), false
                );

            // The rest of the class expects a non-null calculator here until Shutdown.
            PnZCal = ClassTypeImplementingInterface.CreateInstance<IPanZoomCalculator>();
            PnZCal.PropertyChanged += new PropertyChangedEventHandler(OnPnZCalPropertyChanged);
        }

        void OnPnZCalPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( e.PropertyName == "ZoomFactor" )
            {
                IPanZoomCalculator panZoom = sender as IPanZoomCalculator;
                if ( panZoom == null )
                    return;
                _isCheckedAlways = false;
                OnPropertyChanged("IsCheckedAlways");

                // The toggle is on only when fit mode is active and the factor equals
                // FitZoomFactor exactly, so any manual zoom away from the fitted factor turns it
                // off.
                if(panZoom.ZoomMode == ZoomModes.Fit && panZoom.ZoomFactor == panZoom.FitZoomFactor)
                    _PanZoomCommand.State = true;
                else
                    _PanZoomCommand.State = false;
                OnPropertyChanged("IsCheckedState");
            }
        }

        public override bool Shutdown()
        {
            base.Shutdown();

            PnZCal.PropertyChanged -= OnPnZCalPropertyChanged;
            PnZCal = null;

            return true;
        }

        void ApplySelectedPanZoom()
        {
            // Does nothing if there is no selected item; throws if its Tag is not a PanZoomCommands
            // value; other enum values only set the checked state.
            if (_panZoomSelectedItem == null)
                return;
            switch ((PanZoomCommands)_panZoomSelectedItem.Tag)
            {
                case PanZoomCommands.FitCommand:
                    if (ZoomFitToScreenCommand != null)
                        ZoomFitToScreenCommand.Execute(null);
                    break;
                case PanZoomCommands.FullCommand:
                    if (Zoom1Command != null)
                        Zoom1Command.Execute(null);
                    break;
            }
            // Set after the command runs, so a ZoomFactor notification raised during the command,
            // which clears both flags, is overridden and both flags end up true.
            _isCheckedAlways = true;
            OnPropertyChanged("IsCheckedAlways");

            _PanZoomCommand.State = true;
            OnPropertyChanged("IsCheckedState");
        }

        ModelCommand _ZoomFitToScreenCommand;
        public ICommand ZoomFitToScreenCommand { get { return _ZoomFitToScreenCommand; } }

        void ZoomFitToScreenCommandExecute (object Parameter)
        {
            // Pan is reset before fit mode is applied, so the fitted content is not left offset by
            // an earlier drag.
            PnZCal.Pan = new Vector(0, 0);
            PnZCal.ZoomMode = ZoomModes.Fit;
        }

        ModelCommand _Zoom1Command;
        public ICommand Zoom1Command { get { return _Zoom1Command; } }

        void Zoom1CommandExecute (object Parameter)
        {
            // Sets the factor directly and leaves ZoomMode as it is.
            PnZCal.ZoomFactor = 1;
        }

        StateModelCommand _PanZoomCommand;
        public ICommand PanZoomCommand { get { return _PanZoomCommand; } }

        void PanZoomCommandExecute(object Parameter)
        {
            ApplySelectedPanZoom();
        }

        bool PanZoomCommandCanExecute(object Parameter)
        {
            return true;
        }

        public bool AllowZooming { get { return true; } }

        public String IncreaseRepeatButtonToolTip { get { return StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Util.PanZoomSlider.IncreaseToolTip"); } }
        public String DecreaseRepeatButtonToolTip { get { return StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Util.PanZoomSlider.DecreaseToolTip"); } }
    }
}
