/// <summary>
/// The processor of an AMP radio that a device info was read from; the code names it from the
/// global namespace. Only the baseband processor (Bp) is read so far.
/// </summary>
public enum ProcessorType
{
    Bp
}
