/*
 * Opens project, movie, DVD and library editors on the desktop service, and records which project
 * file is being opened in static state that other code reads back. FireEditor asks the document
 * manager for the file's document class and dispatches to FireMovieEditor or FireDVDEditor. The
 * movie and library paths first import the file into the asset database through ImportProject and
 * take the path to remember from the resulting record. The DVD path uses the file name directly.
 * Every service is fetched from AppFramework.PublicInterface at call time.
 */
using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.ElromexTools
{
    public class EditorHelper
    {
        /// <summary>
        /// Set by the open methods and by callers; an empty or null value means no project is being
        /// opened.
        /// </summary>
        private static string _openingProjectPath;
        private static string _lastEditedProject;

        public delegate bool OpeningProjectEditorDelegate( string file );
        public static OpeningProjectEditorDelegate FireOpeningProjectEditor;

        public static string OpeningProjectPath
        {
            get { return _openingProjectPath; }
            set { _openingProjectPath = value; }
        }

        public static bool IsOpeningFromProject
        {
            get
            {
                if ( string.IsNullOrEmpty( _openingProjectPath ) )
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Returns only the file-name part, so 'C:\\work\\demo.proj' gives 'demo.proj'; null while
        /// no path is set.
        /// </summary>
        public static string OpeningProjectName
        {
            get
            {
                if ( string.IsNullOrEmpty( _openingProjectPath ) )
                    return null;
                else
                    return System.IO.Path.GetFileName( _openingProjectPath );
            }
        }

        public static string LastEditedProject
        {
            get { return _lastEditedProject; }
            set { _lastEditedProject = value; }
        }

        /// <summary>
        /// A file whose class matches neither project file type opens nothing and returns false.
        /// </summary>
        public static bool FireEditor( string file )
        {
            IDocumentManager documentMgr = AppFramework.PublicInterface.Get<IDocumentManager>();
            string documentClass;
            documentMgr.QueryDocumentClass( file, out documentClass );
            if ( documentClass == ProjectFileTypes.SequenceProjectFileType )
            {
                return FireMovieEditor( file );
            }
            if ( documentClass == ProjectFileTypes.DVDProjectFileType )
            {
                return FireDVDEditor( file );
            }
            return false;
        }
        public static bool FireMovieEditor( string file )
        {
            // A failed import returns false before any editor is opened. A record with an empty
            // FileName leaves the previous OpeningProjectPath in place.
            DbFileRecord dbRecord = ImportProject( file );
            if ( dbRecord == null )
                return false;

            if ( !string.IsNullOrEmpty( dbRecord.FileName ) )
                OpeningProjectPath = dbRecord.FileName;

            IDesktop desktop = AppFramework.PublicInterface.Get<IDesktop>();
            desktop.OpenNewEditor( dbRecord.FullPath, "Movie", false, null, false, null );

            return true;
        }

        public static DbFileRecord ImportProject( string file )
        {
            IAssetDbImport assetDbImport = AppFramework.PublicInterface.Get<IAssetDbImport>();
            if ( assetDbImport == null )
                return null;

            // Exception from IAssetDBImport if there is space(s) before the folder extension/type name            
            string projectFilePath = System.IO.Path.GetFullPath( file ).ToLower();

            IAssetTypeRegistry typeRegistry = AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            // The type is matched from the full, lower-cased path, but ImportFile still receives
            // the original file argument.
            uint dataType = typeRegistry.MatchFileName( projectFilePath );
            ImportInfo importinfo = new ImportInfo();
            importinfo.AssetTypeId = dataType;

            DbFileRecord dbRecord = null;
            // Returns null both when the import service is missing and when ImportFile reports
            // failure, so callers cannot tell these cases apart.
            if ( !assetDbImport.ImportFile( file, true, importinfo, ref dbRecord ) )
                return null;

            return dbRecord;
        }

        public static bool FireDVDEditor( string file )
        {
            // Unlike the movie path, no import happens here and the method always returns true.
            if ( !string.IsNullOrEmpty( file ) )
                OpeningProjectPath = file;

            IDesktop desktop = AppFramework.PublicInterface.Get<IDesktop>();
            desktop.OpenNewEditor( file, "DVD", false, null, false, null );

            return true;
        }

        public static bool OpenAssetInLibrary( string file )
        {
            // Before we replace our custom handle by the build in we must import the object in the assetDisk
            DbFileRecord dbRecord = ImportProject( file );
            if ( dbRecord == null )
                return false;

            if ( !string.IsNullOrEmpty( dbRecord.FileName ) )
                OpeningProjectPath = dbRecord.FileName;

            //Get the editor which show the library to navigate in the library.
            IDesktop desktop = AppFramework.PublicInterface.Get<IDesktop>();
            if ( desktop != null )
            {
                // Only the first open library editor is shown full size and navigated to the
                // record's Guid. The method still returns true when no library editor is open.
                IEnumerable<IEditorModel> editors = desktop.GetOpenEditors();
                foreach ( var editor in editors )
                {
                    if ( editor is IRichLibraryModel )
                    {
                        desktop.ShowFullsizedEditorView( editor, false );
                        ( editor as IRichLibraryModel ).NavigateToDbItem( dbRecord.Guid );
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates Editor(View) on the UI.
        /// </summary>
        public static void OpenStartupEditor()
        {
            // When the full-size library feature is disabled, this method does nothing.
            IDesktop desktop = AppFramework.PublicInterface.Get<IDesktop>();
            IPixieHandler pixieHandler = AppFramework.PublicInterface.Get<IPixieHandler>();

            if ( pixieHandler.IsFeatureEnabled( PixieFeatureenum.Library_Full_Size_Library ) )
            {
                IRichLibraryModel lib = AppFramework.PublicInterface.Get<IRichLibraryModel>();
                desktop.AddFullSizedEditorUI( lib );
            }
        }

        public static bool OpenDefaultEditor()
        {
            IDesktop desktop = AppFramework.PublicInterface.Get<IDesktop>();
            IPixieHandler pixieHandler = AppFramework.PublicInterface.Get<IPixieHandler>();

            if ( pixieHandler.IsFeatureEnabled( PixieFeatureenum.Library_Full_Size_Library ) )
            {
                IRichLibraryModel lib = AppFramework.PublicInterface.Get<IRichLibraryModel>();
                desktop.AddFullSizedEditorUI( lib );
            }
            else
            {
                // With the feature disabled, an empty Movie editor is opened only when no editor
                // is current; the method returns true in every case.
                if ( desktop.CurrentEditor == null )
                {
                    System.Collections.ObjectModel.Collection<IDbObject> selectedAssets = new System.Collections.ObjectModel.Collection<IDbObject>();
                    desktop.OpenNewEditor( selectedAssets, "Movie", false, null, false, null );
                }
            }

            return true;
        }
    }
}
