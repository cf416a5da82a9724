/*
 * Read-only waveform data exposing width, height and a value per position.
 */
namespace Braveren.TaltaNia
{
    public interface IWaveForm
    {
        uint Height { get; }
        uint Width { get; }
        uint this[uint position] { get; }
        uint Value(uint position); 
    }
}
