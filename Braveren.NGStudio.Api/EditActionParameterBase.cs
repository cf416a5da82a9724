/*
 * An empty class whose only member is a parameterless constructor.
 */
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class EditActionParameterBase
    {
        public EditActionParameterBase()
        {
            
        }
    }


}
