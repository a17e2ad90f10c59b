/// <summary>
/// A panel that fits its content; SetHidden and Hidden work as in UISwitch.
/// </summary>
public class UIFitter : UISwitch {
}
