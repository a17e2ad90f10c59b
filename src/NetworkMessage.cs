/*
 * A named event with an optional byte payload, queued by UdpConnection and handed to its callback
 * on dispatch.
 */
using System;
using System.Runtime;

[Serializable]
internal class NetworkMessage {
	public string Name;
	public byte[] Data;
	
	public NetworkMessage(string name)  {
		Name = string.Empty;
		Data = new byte[0];
		
		this.Name = name;
	}
	
	public NetworkMessage(string name, byte[] data)  {
		Name = string.Empty;
		Data = new byte[0];
		
		this.Name = name;
		this.Data = data;
	}
}
