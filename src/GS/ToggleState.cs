/*
 * Three toggle states, Unchecked, Partial and Checked, numbered 0 to 2.
 */
namespace GS
{
    public enum ToggleState
    {
        Unchecked,
        Partial,
        Checked,
    }
}
