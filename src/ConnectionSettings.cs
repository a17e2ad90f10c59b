using System;

/// <summary>
/// One server endpoint: _1 is the host name or address, _2 the port.
/// </summary>
[Serializable]
public class ConnectionSettings {
	public string _1 = string.Empty;
	public int _2 = 0;
}
