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
			if (receiver == null) {
				receiver = new UdpClient(Net.BROADCAST_PORT);
				receiver.BeginReceive(new AsyncCallback(ReceiveData), null);
			}
		} catch(SocketException e) {
			Debug.Log(e.Message);
		}
	}

	private void ReceiveData(IAsyncResult result) {
		IPEndPoint receiveIpGroup = new IPEndPoint(IPAddress.Any, Net.BROADCAST_PORT);
		Byte[] received;
		if (receiver != null) {
			received = receiver.EndReceive(result, ref receiveIpGroup);
		} else {
			return;
		}
		receiver.BeginReceive(new AsyncCallback(ReceiveData), null);
		ipReceived = Encoding.ASCII.GetString(received);
	}

    private void OnDisable() {
		StopUDPClient();
    }
}
