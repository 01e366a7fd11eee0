/// <summary>
/// The kind of an equipment slot; its name labels the slot in the GUI.
/// </summary>
public enum EquipmentSlotType
{
}
