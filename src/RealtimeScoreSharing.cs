/*
 * Packs the score and the selected legs, body and head into a packed struct, copies it into one
 * unmanaged buffer and passes it to the advertise call. Update reads the receive call into the
 * same buffer and shows the nearby score on a FontRenderer. A negative score means the sender
 * hasn't died.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class RealtimeScoreSharing : MonoBehaviour
{
	private static void BLE_AdvertiseData(IntPtr length, int numBytes) {}
	private static int BLE_GetNewBluetoothData(IntPtr length, int maxBytes) { return 0; }

	private static IntPtr __unmanagedAddr = IntPtr.Zero;
	
	private static IntPtr unmanagedAddr {
		get {
			if(__unmanagedAddr == IntPtr.Zero) {
				// Allocated once at the struct's size and reused by sends and reads.
				__unmanagedAddr = Marshal.AllocHGlobal(expectedPacketSize);
			}
			return __unmanagedAddr;
		}
	}
	private static int expectedPacketSize {
		get {
			return Marshal.SizeOf(typeof(DataPacket));
		}
	}
	
	/// <summary>
	/// Pack=1 leaves no padding: a 2-byte short plus three bytes is 5.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct DataPacket
	{
		public short score;
		public byte legs;
		public byte body;
		public byte head;
	}
	
	public static void UpdateShareData()
	{
		Game g = Game.Instance;
		DataPacket dataPacket;
		dataPacket = new DataPacket();
		dataPacket.score = (short)Score.Instance.score;
		// Negated while alive; the short cast wraps scores above 32767.
		if(!g.HasPlayerDied)
			dataPacket.score = (short)(-dataPacket.score);
		dataPacket.legs = (byte)Inventory.Instance.SelectedLegs;
		dataPacket.body = (byte)Inventory.Instance.SelectedBody;
		dataPacket.head = (byte)Inventory.Instance.SelectedHead;
		ShareData(dataPacket);
	}
	
	public static void ShareData(DataPacket dataPacket)
	{
		Marshal.StructureToPtr(dataPacket, unmanagedAddr, true);
		BLE_AdvertiseData(unmanagedAddr, expectedPacketSize);
	}
	
	public static DataPacket? GetNewData()
	{
		int bytesRetrieved = BLE_GetNewBluetoothData(unmanagedAddr, expectedPacketSize);
		// Short reads give null and leave the display alone.
		if(bytesRetrieved >= expectedPacketSize) {
			return (DataPacket?)Marshal.PtrToStructure(unmanagedAddr, typeof(DataPacket));
		}
		return null;
	}
	
	
	DataPacket? currentValue = null;
	public FontRenderer output;
	
	float timeSinceGotNewData = -1;
	
	void Start()
	{
	}
	
	void Update()
	{
		DataPacket? newData = GetNewData();
		if(newData != null) {
			DataPacket dataPacket = (DataPacket)newData;
			int score = dataPacket.score;
			output.translationKey = Strings.NearbyScoreGot;
			if(score < 0) {
				// A negative score picks the is-on text, shown with its magnitude.
				output.translationKey = Strings.NearbyScoreIsOn;
				score = -score;
			}
			output.numberToInsert = score;
			timeSinceGotNewData = 0;
		}
		
		
		// -1 means no packet yet; after 5 unscaled seconds without one the text is cleared on each
		// frame.
		if(timeSinceGotNewData >= 0) {
			timeSinceGotNewData += Game.unscaledDeltaTime;
			if(timeSinceGotNewData > 5) {
				output.SetActualText(string.Empty);
			}
		}
	}
}
