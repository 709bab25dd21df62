/*
 * AR object kinds numbered implicitly from zero, with Custom as the last value.
 */
namespace PeldaRia.AR
{
    public enum ARObjectType
    {
        Sign,
        Box,
        Sphere,
        SplitGate,
        FinishGate,
        Bariccade,
        Custom
    }
}
