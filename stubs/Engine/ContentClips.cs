// Stand-in for the native media engine, which is outside this code: the clips of a movie
// (SequenceDocument.cs) that hold more than a stretch of a library record's media: a montage
// (MontageClip.cs) and a song of a music provider (a soundstage variation). What such a clip holds
// is its content, which the clip's state keeps through undo, copies and project files; and the
// clips that a sequence insert makes of another document's objects by their ids (a soundstage
// variation, or another movie's clips).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// What a clip holds beside its media; it makes the clip of its kind.
    /// </summary>
    [Serializable]
    public abstract class ClipContent
    {
        internal abstract ContentClip NewClip(StandInClip plain);

        /// <summary>
        /// The library records of the media it uses beside the clip's own.
        /// </summary>
        internal virtual IEnumerable<Guid> Media { get { return new Guid[0]; } }

        internal T Copy<T>() where T : ClipContent
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// A copy of the clip's content; null for a plain clip.
        /// </summary>
        internal static ClipContent Of(StandInClip clip)
        {
            ContentClip content = clip as ContentClip;
            return content == null ? null : content.Content.Copy<ClipContent>();
        }

        /// <summary>
        /// The clip of the kind that the content makes, as the plain clip is; the plain clip
        /// without content.
        /// </summary>
        internal static StandInClip Restore(ClipContent content, StandInClip plain)
        {
            return content == null ? plain : content.Copy<ClipContent>().NewClip(plain);
        }
    }

    /// <summary>
    /// A clip with content: a clip as the plain one it is made from is, holding the content.
    /// </summary>
    public abstract class ContentClip : StandInClip
    {
        protected ContentClip(StandInClip plain, ClipContent content)
            : base(plain.Document, plain.ObjectId, plain.Name, plain.Type, plain.MediaGuid, plain.Categories)
        {
            foreach (FieldInfo field in typeof(StandInClip).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(this, field.GetValue(plain));
            Content = content;
        }

        internal ClipContent Content;

        /// <summary>
        /// What an insert by id (IDInsertInfo) takes: a soundstage variation (its document) or
        /// another movie's clip; null for other objects.
        /// </summary>
        internal static object Source(IDInsertInfo info)
        {
            ObjectIdentifier id = info.ObjectId as ObjectIdentifier;
            IDocument source = id == null ? null : PublicInterface.Get<IDocumentManager>().GetDocument(id.DocumentId);
            SoundstageVariationDocument song = source as SoundstageVariationDocument;
            SequenceDocument movie = source as SequenceDocument;
            return song != null && song.RootObjectId.Equals(id) ? song : movie == null ? null : movie.GetObject(id) as StandInClip;
        }

        /// <summary>
        /// The clip of an insert by id: a song of the variation, or a copy of the clip; its mark
        /// in and length are the info's, where it gives them.
        /// </summary>
        internal static StandInClip Of(SequenceDocument document, IDInsertInfo info)
        {
            SoundstageVariationDocument song = Source(info) as SoundstageVariationDocument;
            StandInClip clip = song == null ? SequenceClipState.Of((StandInClip)Source(info)).ToClip(document, document.NewId())
                : new SoundstageClip(new StandInClip(document, document.NewId(), song.Name, ObjectType.Soundstage, song.RecordGuid, SourceCategories.Audio)
                    { MarkIn = MTime.Zero, Duration = song.State.DefaultDuration }, song.State.Copy<VariationState>());
            if (info.MarkIn.IsAssigned)
                clip.MarkIn = info.MarkIn;
            if (info.Duration.IsAssigned)
                clip.Duration = info.Duration;
            return clip;
        }
    }

    /// <summary>
    /// A song of a music provider in a movie: the variation's provider and selection; its name
    /// and length are the clip's.
    /// </summary>
    public class SoundstageClip : ContentClip, ISoundstageVariation
    {
        internal SoundstageClip(StandInClip plain, VariationState variation)
            : base(plain, variation)
        {
        }

        internal VariationState Variation { get { return (VariationState)Content; } }

        public Guid ProviderID { get { return Variation.ProviderID; } }
        public string Organization { get { return Variation.Organization; } }
        public string SelectionCookie { get { return Variation.SelectionCookie; } }
        public MTime DefaultDuration { get { return Duration; } }
        public bool IsNewVariation { get { return string.IsNullOrEmpty(SelectionCookie); } }

        /// <summary>
        /// Gives the clip of a sequence another selection (the sequence's soundstage variation
        /// command); a clip that is no song keeps what it has.
        /// </summary>
        internal static void Select(StandInClip clip, string organization, string cookie)
        {
            SoundstageClip song = clip as SoundstageClip;
            if (song != null)
            {
                song.Variation.Organization = organization;
                song.Variation.SelectionCookie = cookie;
            }
        }
    }
}
