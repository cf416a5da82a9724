/*
 * Lists transform targets: file, DVD, mobile device, web or XML.
 */
namespace Braveren.TaltaNia
{
    public enum TransformType
    {
        None,
        File,
        Dvd,
        MobileDevice,
        Web,
        XML
    }
}
