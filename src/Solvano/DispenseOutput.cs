/*
 * Names the possible outcomes of a dispense, from full to device faults.
 */
namespace VALVAVO.Solvano
{
    public enum DispenseOutput
    {
        ALL,
        PARTIAL,
        NONE,
        DEVICE_ERROR,
        DEVICE_OFF
    }
}
