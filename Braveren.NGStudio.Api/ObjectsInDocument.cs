/*
 * Wraps a document, one or more object IDs and an optional view time for TaltaNia's
 * IObjectsInDocument. The array constructor copies the IDs and scans each through the document to
 * set ContainsEffect; the single-ID constructors skip that scan.
 */
using AS = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class ObjectsInDocument : AS.IObjectsInDocument
    {
        public ObjectsInDocument(AS.IDocument doc, AS.ID obj, AS.MTime view_time) : this(doc, obj)
        {
            _ViewTime = view_time;
        }

        public ObjectsInDocument(AS.IDocument doc, AS.ID[] objects, AS.MTime view_time) : this(doc, objects)
        {
            _ViewTime = view_time;
        }

        /// <summary>
        /// Stays Unassigned unless a constructor taking a view time overwrites it after the chained
        /// constructor runs.
        /// </summary>
        AS.MTime _ViewTime = AS.MTime.Unassigned;

        public ObjectsInDocument(AS.IDocument doc, AS.ID obj)
        {
            this._document = doc;
            _objectIDs = new AS.ID[] { obj };
        }

        public ObjectsInDocument(AS.IDocument doc, AS.ID[] objects)
        {
            this._document = doc;
            if (objects != null)
            {
                // Clone copies the array, so later changes to the caller's array do not alter this
                // object; a null array leaves the IDs null.
                _objectIDs = (AS.ID[])objects.Clone();
            }
            if (_document != null && _objectIDs != null)
            {
                foreach (AS.ID id in _objectIDs)
                {
                    if (id != null)
                    {
                        AS.IObjectSnapshot snap = _document.GetObject(id);
                        if (snap != null)
                        {
                            // A snapshot counts as an effect when As<IEffect> gives non-null; null
                            // IDs and IDs with no snapshot are skipped.
                            AS.IEffect effect = snap.As<AS.IEffect>();
                            if (effect != null)
                            {
                                _bContainsEffect = true;
                            }
                        }
                    }
                }
            }
        }

        public AS.MTime ViewTime
        {
            get { return _ViewTime; }
        }

        public AS.IDocument Document
        {
            get { return _document; }
        }

        public AS.ID ObjectID
        {
            get { return _objectIDs[0]; }
        }

        public AS.ID[] AllObjects
        {
            // Returns the stored array itself, not a copy.
            get { return _objectIDs; }
        }

        public bool ContainsEffect
        {
            get { return _bContainsEffect; }
        }

        private AS.IDocument _document;
        private AS.ID[] _objectIDs;
        private bool _bContainsEffect = false;
    }
}
