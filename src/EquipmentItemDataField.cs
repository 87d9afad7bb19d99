/// <summary>
/// Equipment item data fields with explicit values 0 to 9, Code through DefaultOwned.
/// </summary>
public enum EquipmentItemDataField
{
    Code = 0,
    Name = 1,
    SpriteName = 2,
    Cost = 3,
    Element = 4,
    BasePower = 5,
    ElementPower = 6,
    Rarity = 7,
    Description = 8,
    DefaultOwned = 9
}
