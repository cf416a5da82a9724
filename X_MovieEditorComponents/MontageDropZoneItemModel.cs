/*
 * Models one numbered input slot of a montage clip for binding: a display name built from the slot
 * index, a lazily resolved preview image, a drop flag fixed at construction, and a paste command.
 * The image is found in steps: read the clip's input list, look up that slot's input object in the
 * sequence document, ask the playee controller for an input playee for the montage clip and that
 * input, then take the playee's display sequence as an image source. The paste command sends a
 * PasteInputToMontage edit action to the sequence model, naming the clip by its clip and track
 * index and this slot's index.
 */
using System;
using System.Windows.Input;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Represents a drop zone within a montage item.
    /// </summary>
    public class MontageDropZoneItemModel
    {
        /// <summary>
        /// Slot position in the clip's input list; it drives the name, the input lookup and the
        /// paste action.
        /// </summary>
        private uint _index;
        private bool _canDrop;
        private IImageSource _imageSource;
        private ISequenceClipModel _clipModel;

        private readonly ModelCommand _pasteToDropZoneCommand;

		public MontageDropZoneItemModel( ISequenceClipModel clipModel, UInt32 index, bool canDrop ) 
        {
            _index = index;
            _clipModel = clipModel;
            _canDrop = canDrop;
            _pasteToDropZoneCommand = new ModelCommand( ExecutePasteToDropZone );
		}

        /// <summary>
        /// Gets the name of the MontageDropZone.
        /// </summary>
        public string Name
        {
            get
            {
                // For example, index 2 gives "Drop Zone 2".
                return "Drop Zone " + _index;
            }
        }

        /// <summary>
        /// Gets the image source of the input in the montage drop zone, or null if there is no input.
        /// </summary>
        public IImageSource ImageSource
        {
            get
            {
                // must return the same object all the time
                if (_imageSource != null)
                {
                    return _imageSource;
                }

                // Every early return below gives null without filling the cache, so a later read
                // repeats the whole lookup until one succeeds; a base clip that is not an input
                // list has no slots to show.
                IInputList inputList = _clipModel.BaseClip.As<IInputList>();
                if (inputList == null)
                {
                    return null;
                }

                ID inputId = inputList.GetInput( _index );
                IBaseClip clipInDropZone = null;
                // The input list yields only an ID; the object may be missing from the document or
                // may not be a clip.
                IObjectSnapshot objectSnapshot = _clipModel.SequenceModel.Document.GetObject( inputId );
                if (objectSnapshot != null)
                {
                    clipInDropZone = objectSnapshot.As<IBaseClip>();
                }

                if (clipInDropZone == null)
                {
                    return null;
                }

                IPlayeeController playeeController = PublicInterface.Get<IPlayeeController>();
                // The playee is created from the montage clip's id together with the id of the
                // clip sitting in this slot.
                IPlayee playee = playeeController.CreateEWPInputPlayee( _clipModel.BaseClip.ObjectId, clipInDropZone.ObjectId );

                if ( !(playee is IEWPInputPlayee) )
                {
                    return null;
                }

                ISequence displaySequence = ( playee as IEWPInputPlayee ).DisplaySequence;
                if ( displaySequence == null )
                {
                    return null;
                }

                // Only this path fills the cache, so the first successful result is returned on
                // every later read.
                _imageSource = displaySequence.As<IImageSource>();

                return _imageSource;
            }
        }

        public UInt32 Index
        {
            get
            {
                return _index;
            }
        }

        public ICommand PasteToDropZoneCommand
        {
            get
            {
                return _pasteToDropZoneCommand;
            }
        }

        private void ExecutePasteToDropZone( object parameter )
        {
            // ClipIndex and TrackIndex are read when the command runs, not captured at
            // construction; the command parameter is not used.
            _clipModel.SequenceModel.DoEditAction( EditActions.PasteInputToMontage, EditActionType.doIt, new EditActionParameterPasteInputToMontage( _clipModel.ClipIndex, _clipModel.TrackIndex, _index ) );
        }

        public bool CanDrop
        {
            get { return _canDrop; }
        }
    }
}
