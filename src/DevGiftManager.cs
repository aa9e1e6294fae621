using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using SRF;
using System.Collections.Generic;

public class DevGiftManager : MonoBehaviour {

	public FontRenderer userIDText;


	public string ID{get{ return Inventory.Instance.UserID; }}

	//https://stackoverflow.com/questions/321370/how-can-i-convert-a-hex-string-to-a-byte-array
	public static byte[] StringToByteArray(string hex) {
		int NumberChars = hex.Length;
		byte[] bytes = new byte[NumberChars / 2];
		for (int i = 0; i < NumberChars; i += 2)
			bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
		return bytes;
	}

	string GetPassedData(){
		using(ProfilerBlock.Start("DevGiftManager.GetPassedData"))
		{
#if !UNITY_EDITOR
			if (PlayerPrefs.HasKey("url"))
			{
				string url = PlayerPrefs.GetString("url");
				if (url.StartsWith("steppypants://"))
				{
					url = url.Substring("steppypants://".Length);
				}
				else
				{
					url = null;
				}
				PlayerPrefs.DeleteKey("url");
				return url;
			}
#endif				
		}
		return string.Empty;
	}

	void HandleData(string passedData)
	{
		try{
			byte[] inputBuffer = System.Convert.FromBase64String(passedData);
			byte[] outputBuffer = new byte[inputBuffer.Length];
			string plaintext = string.Empty;

			byte[] Key = StringToByteArray("YOUR_GIFT_KEY_HEX");
			byte[] IV = StringToByteArray("YOUR_GIFT_IV_HEX");
			using ( RijndaelManaged rDel = new RijndaelManaged())
			{
				rDel.Mode = CipherMode.CBC;
				rDel.Padding = PaddingMode.PKCS7;

				using(ICryptoTransform cTransform = rDel.CreateDecryptor(Key, IV))
				{
					using (MemoryStream msDecrypt = new MemoryStream(inputBuffer))
					{
						using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, cTransform, CryptoStreamMode.Read))
						{
							int numRead = csDecrypt.Read(outputBuffer, 0, outputBuffer.Length);
							plaintext = Encoding.UTF8.GetString(outputBuffer, 0, numRead);
						}
					}
				}
			}

			Dictionary<string, object> decodedData = SRF.Json.Deserialize(plaintext) as Dictionary<string, object>;
			if(decodedData == null){
				return;
			}

			string debugString = string.Empty;

			Dictionary<string, int> itemsGot = new Dictionary<string, int>();
			bool hadIDMatch = false;
			bool usedUniqueGift = true;
			foreach(KeyValuePair<string, object> pair in decodedData){
				string key = pair.Key;
				object value = pair.Value;
				if(key == "userid"){
					if(value.ToString() != ID){
						debugString += "ID/No match ";
					}else{
						debugString += "ID/Match ";
						hadIDMatch = true;
					}
				}else if(key == "uniqueGift"){
					string uniqueID = value.ToString();
					if(PlayerPrefs.HasKey(uniqueID)){
						debugString += "Claimed/Yes ";
					}else{
						debugString += "Claimed/No ";
						PlayerPrefs.SetInt(uniqueID, 1);
						usedUniqueGift = false;
					}
				}else{
					int number = int.Parse(value.ToString());
					debugString += "Giving " + number + "x " + key + ";";
					itemsGot.Add(key, number);
				}
			}

			if(hadIDMatch && !usedUniqueGift){
				foreach(KeyValuePair<string, int> pair in itemsGot){
					Inventory.Instance.GetItem(pair.Key).Value += pair.Value;
				}
			}
		}catch(System.Exception){
		}
	}
	
	// Update is called once per frame
	public void Update () {
		
		int frameDiff = Time.frameCount - Game.Instance.LastPausedApplicationOnFrame;
        if (frameDiff < 10 || Utils.Repeat(frameDiff, 60) == 0)
        {
			if(userIDText != null && userIDText.gameObject.activeInHierarchy){
				userIDText.SetActualText(this.ID);
			}
			string passedData = GetPassedData();
			//This data is passed through the URL that I generate for I was too lazy to make another one.
			if (passedData == "makesticker")
			{
				if (!Game.Instance.IsInLauncherSelect && Game.Instance.CanDeepLink)
				{
					Game.Instance.IsInStartupCamera = false;
					Game.Instance.menuState = MenuState.StickerEditor;
				}

				passedData = null;
			}
			if (Utils.IsNotNullOrEmpty(passedData))
			{
				using (ProfilerBlock.Start("DevGiftManager.HandleData"))
				{
					HandleData(passedData);
				}
			}
		}
	}
}
