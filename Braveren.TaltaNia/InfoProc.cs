/*
 * Declares a callback that receives an IPType kind and an untyped Info object.
 */
namespace Braveren.TaltaNia
{
    [CSharpGenerator.ExportedInterface("CB23C6DE-8CA1-4e30-AB23-4804CC6EC607")]
    public delegate void InfoProc(IPType eType, object Info);
}
