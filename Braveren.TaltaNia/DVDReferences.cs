/*
 * Abstract read-only handles for DVD references: menus and buckets pair an object ID with a link
 * or anchor number, while buttons and links expose just one number.
 */
namespace Braveren.TaltaNia
{
    public abstract class MenuReference
    {
        public abstract ID ObjectId { get; }
        public abstract uint LinkId { get; }
    }

    public abstract class BucketReference
    {
        public abstract ID ObjectId { get; }
        public abstract uint AnchorId { get; }
    }

    public abstract class ButtonInfo
    {
        public abstract uint ButtonId { get; }
    }

    public abstract class LinkInfo
    {
        public abstract uint LinkId { get; }
    }
}
