/// <summary>
/// One class slot of the player's loadout (Game.LoadSlot / SaveSlot).
/// </summary>
public class ClassInfo {
	/// <summary>Slot 1..Game.SlotCount.</summary>
	public int profile;
	/// <summary>"" when the slot has no name; its Length is read.</summary>
	public string name = "";
	/// <summary>Weapon index 0..4 and mode 0..2 of each slot.</summary>
	public int primary_weapon;
	public int primary_mode;
	public int secondary_weapon;
	public int secondary_mode;
	public int equipment;
}
