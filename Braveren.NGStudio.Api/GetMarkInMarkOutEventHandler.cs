/*
 * A delegate whose handler returns the mark-in and mark-out times and a source category through
 * out parameters.
 */
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public delegate void GetMarkInMarkOutEventHandler(out MTime markIn, out MTime markOut, out SourceCategories sourceCategory);
}
