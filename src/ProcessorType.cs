/// <summary>
/// The processor of an AMP radio that a device info was read from; the code names it from the
/// global namespace: the baseband processor (Bp) or the application processor (Ap).
/// </summary>
public enum ProcessorType
{
    Bp,
    Ap,
}
