using System;

namespace Braveren.AppFramework.WPF
{
    public partial class Model
    {
        /// <summary>
        /// The model itself when it is of the given type (or derives from or implements it), else
        /// the first model of that type nested in it, at any depth; null for no model.
        /// </summary>
        public static IModel FindModelFrom(IModel model, Type toSearchFor)
        {
            if (model == null || toSearchFor.IsInstanceOfType(model))
                return model;
            return model.FindModel(toSearchFor, true);
        }
    }
}
