/// <summary>
/// Called by SpriteZone for each element it makes, level children included.
/// </summary>
public delegate void ElementSetupCb(ZoneElement element);
