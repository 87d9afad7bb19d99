/*
 * Contract for items that expose a float percentage chance through a read-only property.
 */
namespace CustomUtils
{
    public interface IProbabilityItem
    {
        float PercentageChance { get; }
    }
}
