namespace Braveren.TaltaNia
{
    /// <summary>
    /// Explicit values; None is 5, not 0, so a default-initialized field reads as Layer.
    /// </summary>
    public enum FillSpreadTypes
    {
        /// <summary>
        /// Zero, so the default of this type.
        /// </summary>
        Layer = 0,
        /// <summary>
        /// Explicit values keep stored data valid.
        /// </summary>
        Line = 1,
        /// <summary>
        /// Explicit values keep stored data valid.
        /// </summary>
        Word = 2,
        /// <summary>
        /// Explicit values keep stored data valid.
        /// </summary>
        Letter = 3,
        /// <summary>
        /// Explicit values keep stored data valid.
        /// </summary>
        Detail = 4,
        /// <summary>
        /// None is the last value, not zero.
        /// </summary>
        None = 5
    }

    /// <summary>
    /// IFillParameterValue is the interface representing a fill in the look editor of fx window
    /// This is the base type for all fill-derived types like IImageParameterValue, IBrushParameterValue and the like.
    /// </summary>
    /// <remarks>
    /// The client should never need to cast to this type, as the public tag applied on interface IParameterValue, 
    /// which inherits from IFillParameterValue, is offered public for usual fx access purposes.
    /// </remarks>
	public interface IFillParameterValue : IParameterValue
	{
		/// <summary>
		/// Controls how the fill is spread over the text or layer.
		/// </summary>
		FillSpreadTypes FillSpreadType { get; set; }
	}
}
