/*
 * An operator's parameter set: its identity and parameter list with lookup by ID, numeric range
 * queries, interpolation into caller arrays, equality checks that can skip some parameter IDs, and
 * preset application.
 */
using System.Collections.Generic;
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IOperatorProperty
    {
        OperatorId ID { get; }
        IList<IParameter> Parameters { get; }

        XmlDocument XML { get; }

        bool IsActive { get; }
        bool IsStatic { get; }
        bool GeneratesAlpha { get; }

        IParameter GetParameter(int ParamID);
        /// <summary>
        /// As out parameters, all four values are assigned by any implementation, even when the
        /// result is false.
        /// </summary>
        bool GetNumericParameterInfo(int ParamID, out double dmin, out double dmax, out double ddefault, out double dgranularity);

        double[] GetNumericValuePositions(int ParamID, Keyframe Start, double value);

        /// <summary>
        /// Results go into the caller's PosX and PosY arrays, not into a return value.
        /// </summary>
        bool InterpolatePositions(int ParamIDX, int ParamIDY, MTime start, MTime step, int samples, double[] PosX, double[] PosY);

        bool Equals(IOperatorProperty other);

        bool Equals(IOperatorProperty other, int[] IgnoreIDs);

        MTime Duration { get; set; }
        bool Writable { get; }
        bool ApplyPreset(IOperatorPreset iEP);
    }
}
