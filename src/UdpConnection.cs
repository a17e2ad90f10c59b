/*
 * Runs one UDP link. The socket callbacks run on pool threads and only append NetworkMessage
 * entries to a locked list; the owner calls DispatchMessages to pass them to Callback one at a
 * time under ChannelName. Open resolves Target, binds a local endpoint of the matching address
 * family and starts receiving, then queues "ready". If anything fails it closes and queues
 * "failed" instead. When a key length is positive, every datagram starts with that many bytes of
 * the SHA1 of the payload followed by the key: Send writes this prefix and OnReceive checks it.
 */
using System;
using System.Collections.Generic;
using System.Runtime;

[Serializable]
internal class UdpConnection {
	public string ChannelName;
	public ResponseCallback Callback;
	public bool BindToPort;
	public ConnectionSettings Target;
	/// <summary>
	/// SendKeyLength counts the hash bytes put in front of each packet, not the key's bytes; it
	/// must not exceed the length of what Encode.SHA1 returns.
	/// </summary>
	public byte[] SendKey;
	public int SendKeyLength;
	public byte[] ReceiveKey;
	public int ReceiveKeyLength;
	public bool IsReady;
	
	private string host;
	private int port;
	
	public System.Net.Sockets.Socket UdpSocket;
	public bool ReceiveStopped;
	
	private System.Net.EndPoint localEndPoint;
	private System.Net.EndPoint remoteEndPoint;
	private System.Net.EndPoint receiveEndPoint;
	private int sendBufferSize;
	private int receiveBufferSize;
	private byte[] receiveBuffer;
	
	private List<NetworkMessage> messages;
	
	public UdpConnection()  {
		ChannelName = string.Empty;
		host = string.Empty;
		sendBufferSize = 1024;
		receiveBufferSize = 1024;
		receiveBuffer = new byte[receiveBufferSize];
		messages = new List<NetworkMessage>();
	}
	
	public virtual void Open()  {
		// Does nothing while a socket exists, so Close must run before the link can be reopened.
		if (UdpSocket != null) return;
		host = Target._1;
		port = Target._2;
		ReceiveStopped = false;
		
		try {
			remoteEndPoint = Netcom.ResolveEndPoint(host, port);
			
			// With BindToPort the local port equals the remote port; otherwise port 0 lets the
			// system pick one.
			if (remoteEndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) if (BindToPort) localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, port); else localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0);
			else if (BindToPort) localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, port); else localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
			
			UdpSocket = new System.Net.Sockets.Socket(remoteEndPoint.AddressFamily, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
			UdpSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, 1);
			UdpSocket.SendBufferSize = sendBufferSize;
			UdpSocket.Blocking = true;
			UdpSocket.Bind(localEndPoint);
			receiveEndPoint = localEndPoint;
			UdpSocket.BeginReceiveFrom(receiveBuffer, 0, receiveBufferSize, System.Net.Sockets.SocketFlags.None, ref receiveEndPoint, OnReceive, null);
			lock(messages) messages.Add(new NetworkMessage("ready"));
			IsReady = true;
		} catch(System.Exception) {
			Close();
			lock(messages) messages.Add(new NetworkMessage("failed"));
		}
	}
	
	/// <summary>
	/// Runs on a thread-pool thread, so it only appends to the message list, under its lock, which
	/// DispatchMessages reads on the main loop. A failed EndReceiveFrom returns without re-arming,
	/// which ends receiving. Only a datagram that passes the signature check moves remoteEndPoint.
	/// </summary>
	private void OnReceive(System.IAsyncResult result)  {
		int received = 0;
		
		try {
			received = UdpSocket.EndReceiveFrom(result, ref receiveEndPoint);
		} catch(System.Exception) {
			return;
		}
		
		// A zero-byte datagram queues nothing, and the code below then stops receiving and sets
		// ReceiveStopped.
		if (received > 0) {
			byte[] payload = null;
			
			if (ReceiveKey != null && ReceiveKeyLength > 0) {
				// With a key, a datagram no longer than the prefix is dropped. Example:
				// ReceiveKeyLength 4 and 10 bytes received give a 6-byte payload, and the SHA1 of
				// those 6 bytes plus ReceiveKey must match bytes 0 to 3.
				if (received > ReceiveKeyLength) {
					int length = received - ReceiveKeyLength;
					payload = new byte[length];
					System.Array.Copy(receiveBuffer, ReceiveKeyLength, payload, 0, length);
					int keyLength = ReceiveKey.Length;
					byte[] signed = new byte[length + keyLength];
					payload.CopyTo(signed, 0);
					ReceiveKey.CopyTo(signed, length);
					byte[] hash = Encode.SHA1(signed);
					
					for (int index = 0; index < ReceiveKeyLength; index++) if (receiveBuffer[index] != hash[index]) {
						payload = null;
						break;
					}
				}
			} else {
				payload = new byte[received];
				System.Array.Copy(receiveBuffer, 0, payload, 0, received);
			}
			
			if (payload != null) {
				remoteEndPoint = receiveEndPoint;
				lock(messages) messages.Add(new NetworkMessage("receive", payload));
			}
		}
		
		try {
			if (received > 0) {
				ReceiveStopped = false;
				UdpSocket.BeginReceiveFrom(receiveBuffer, 0, receiveBufferSize, System.Net.Sockets.SocketFlags.None, ref receiveEndPoint, OnReceive, null);
			} else ReceiveStopped = true;
		} catch(System.Exception) {
			
		}
	}
	
	/// <summary>
	/// Before Open or after Close, this does nothing. With a key, the packet is the first
	/// SendKeyLength bytes of SHA1(data followed by SendKey), then data; the peer must use the same
	/// key and prefix length for receiving.
	/// </summary>
	public virtual void Send(byte[] data)  {
		if (UdpSocket == null) return;
		
		if (SendKey != null && SendKeyLength > 0) {
			int length = data.Length;
			int keyLength = SendKey.Length;
			byte[] signed = new byte[length + keyLength];
			data.CopyTo(signed, 0);
			SendKey.CopyTo(signed, length);
			byte[] hash = Encode.SHA1(signed);
			byte[] packet = new byte[length + SendKeyLength];
			
			for (int index = 0; index < SendKeyLength; index++) packet[index] = hash[index];
			data.CopyTo(packet, SendKeyLength);
			data = packet;
		}
		
		// Sends to the address the last accepted datagram came from, because OnReceive rewrites
		// remoteEndPoint on every datagram that it queues.
		UdpSocket.BeginSendTo(data, 0, data.Length, System.Net.Sockets.SocketFlags.None, remoteEndPoint, OnSend, null);
	}
	
	/// <summary>
	/// Send errors are discarded and queue no message.
	/// </summary>
	private void OnSend(System.IAsyncResult result)  {
		try {
			UdpSocket.EndSendTo(result);
		} catch(System.Exception) {
			
		}
	}
	
	/// <summary>
	/// Once UdpSocket is null, a further call only clears IsReady. Errors from Shutdown and Close
	/// are ignored, so the reference is cleared in every case.
	/// </summary>
	public virtual void Close()  {
		IsReady = false;
		
		if (UdpSocket == null) {
			return;
		}
		
		try {
			UdpSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
		} catch(System.Exception) {
			
		}
		
		try {
			UdpSocket.Close();
		} catch(System.Exception) {
			
		}
		
		UdpSocket = null;
		ReceiveStopped = false;
	}
	
	/// <summary>
	/// Delivers at most one message per call, under the list's lock that OnReceive takes too. More
	/// than 50 pending messages count as a stalled consumer: the queue is dropped, the link closes
	/// and reports "failed". Returns false after any failure.
	/// </summary>
	public virtual bool DispatchMessages()  {
		lock(messages) {
			int count = messages.Count;

			if (count > 0) {
				if (count > 50) {
					messages.Clear();
					Close();
					Callback(ChannelName, "failed", null);
					return false;
				}
			
				// Callback runs while the lock is held, so OnReceive waits to queue until Callback
				// returns.
				string name = messages[0].Name;
			
				if (name == "receive") {
					Callback(ChannelName, name, messages[0].Data);
					messages.RemoveAt(0);
				} else {
					messages.RemoveAt(0);
					Callback(ChannelName, name, null);
				
					// Only "failed" ends the call with false; "ready" and received data both
					// return true.
					if (name == "failed") return false;
				}
			}
			
			return true;
		}
	}
}
