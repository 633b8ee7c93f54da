/*
 * Lets one side announce its IP address on the local network over UDP and another side pick it up.
 * BroadcastIP sends the address as ASCII text to a broadcast address on Net.BROADCAST_PORT. A
 * listener started by StartReceivingIP on that port keeps the latest text received in ipReceived.
 * StartBroadcastingIP must run before BroadcastIP, and StopUDPClient closes both clients, which
 * also ends the receive loop.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class UDPBroadcast {

	public string ipReceived;
	private UdpClient sender;
	private UdpClient receiver;

	public UDPBroadcast(Net net_) {
		ipReceived = string.Empty;
		StopUDPClient();
	}

	public void StartBroadcastingIP() {
		sender = new UdpClient(0, AddressFamily.InterNetwork);
		IPEndPoint recIPEP = new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("WW2T_BROADCAST_ADDRESS") ?? "255.255.255.255"), Net.BROADCAST_PORT);
        sender.Connect(recIPEP);
	}

	public void BroadcastIP() {
		string myIP = Network.player.ipAddress.ToString();
		if (myIP != string.Empty) {
			// Connect already fixed the destination, so Send needs no endpoint; ASCII is one byte
			// per character, so Length equals the byte count.
			sender.Send(Encoding.ASCII.GetBytes(myIP), myIP.Length);
		}
	}

	public void StopUDPClient() {
		if (sender != null) {
			try {
				sender.Close();
			} catch (Exception e) {
				Debug.Log("Could not close udp client: " + e.ToString());
			}
			// Nulling the field lets the start methods create a fresh client later, since
			// StartReceivingIP only builds one when the field is null.
			sender = null;
		}
		if (receiver != null) {
			try {
				receiver.Close();
			} catch (Exception e) {
				Debug.Log("Could not close udp client: " + e.ToString());
			}
			receiver = null;
		}
	}

	public void StartReceivingIP() {
		ipReceived = string.Empty;

		try {
			// A call while already listening only clears ipReceived, so at most one receive loop
			// runs at a time.
			if (receiver == null) {
				receiver = new UdpClient(Net.BROADCAST_PORT);
				receiver.BeginReceive(new AsyncCallback(ReceiveData), receiver);
			}
		} catch(SocketException e) {
			Debug.Log(e.Message);
		}
	}

	// ReceiveData. On a thread of the pool; once StopUDPClient has closed its client, the receive ends.
	private void ReceiveData(IAsyncResult result) {
		IPEndPoint receiveIpGroup = new IPEndPoint(IPAddress.Any, Net.BROADCAST_PORT);
		UdpClient client = (UdpClient)result.AsyncState;
		Byte[] received;
		try {
			received = client.EndReceive(result, ref receiveIpGroup);
			// Re-arming before storing keeps the loop going; each datagram overwrites ipReceived,
			// so the latest sender wins.
			client.BeginReceive(new AsyncCallback(ReceiveData), client);
		} catch (ObjectDisposedException) {
			return;
		} catch (SocketException e) when (e.SocketErrorCode == SocketError.OperationAborted) {
			return;
		}
		ipReceived = Encoding.ASCII.GetString(received);
	}

    private void OnDisable() {
		StopUDPClient();
    }
}
