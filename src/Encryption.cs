/*
 * Runs a serial-number licence check against a remote server and, on a signed success reply, saves
 * the reply and replaces the shared content key. Check calls DoCheck on a primary endpoint and
 * tries a second endpoint only if the first throws. DoCheck posts the serial, an install timestamp
 * from software_age and a device footprint, then maps short numeric replies to AuthForm error
 * buttons. Any other reply goes to CheckResponse, which unwraps an RSA key from a Resources asset
 * with Decrypt and XOR, and decodes the reply with RsaDecrypt. Init resets the static m_authForm
 * to null, and every failure path calls into it, so it must be assigned before Check runs.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System;
using System.Net;

public class Encryption {
	
	/// <summary>
	/// PlayerPrefs key under which an accepted raw server reply is stored.
	/// </summary>
	private const string m_additional = "Additional";
	
	public static AuthForm m_authForm;
	
	/// <summary>
	/// Init sets the initial value; a successful check replaces it with the UTF-8 bytes of the
	/// serial number recovered from the signed reply.
	/// </summary>
	public static byte[] m_key;

	public static void Init () {
		// init key
		m_authForm = null;
		m_key = Encoding.UTF8.GetBytes("YOUR_CONTENT_KEY");
		World.Handler();
	}
	
	public static void Check (string serialNumber) {
		// This stays true only when the first DoCheck throws; an error code returned by the server
		// is not an exception, so it does not trigger the backup.
		bool isException = true;
		
		try {
			DoCheck(serialNumber, "http://license-server.example/fence/knock_check.php");
			isException = false;
		} catch (Exception e) {
			World.logger.WriteLine("EXCEPTION: an error occured while trying to check serial number on server 1.", false);
			World.logger.WriteLine(e.Message, false);
		}
		
		if(isException) {
			try {
				DoCheck(serialNumber, "http://license-backup.example/fence/knock_check_light.php");
			} catch (Exception e2) {
				World.logger.WriteLine("EXCEPTION: an error occured while trying to check serial number on server 2.", false);
				World.logger.WriteLine(e2.Message, false);
				// The generic error is shown only after both endpoints have thrown.
				m_authForm.PushSerialButton(AuthForm.errorSerialNumber);
			}
		}
		
	}
	
    private static void DoCheck (string serialNumberText, string url) {
		// Dashes are removed before sending, so "AB-CD" is posted as "ABCD".
		serialNumberText = serialNumberText.Replace("-", string.Empty);
		
		// software age
		string creationTime = software_age();
		
		// version, device model, device id, operating system
		string footstring = "version=" + World.Version;
		footstring += "; model=" + SystemInfo.deviceModel;
		footstring += "; deviceId=" + SystemInfo.deviceUniqueIdentifier;
		footstring += "; system=" + SystemInfo.operatingSystem;
		
		HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(url);
		ASCIIEncoding enc = new System.Text.ASCIIEncoding();
		
		string postData = "serial_number=" + serialNumberText;
		postData += "&install_time=" + creationTime;
		postData += "&footprint=" + footstring;
		
		byte[] data = ((Encoding)enc).GetBytes(postData);
		
		hwr.Method = "POST";
		hwr.ContentType = "application/x-www-form-urlencoded";
		// ContentLength comes from the same byte array that is written below, so the two always
		// match.
		hwr.ContentLength = data.Length;
		
		using (Stream stream = hwr.GetRequestStream()) {
			stream.Write(data, 0, data.Length);
		}
		
		HttpWebResponse wr = (HttpWebResponse)hwr.GetResponse();
		string response = new StreamReader(wr.GetResponseStream()).ReadToEnd();
		// Replies "0" to "4" are status codes; any other text is treated as an encrypted, signed
		// payload.
		if(response == "0") {
			World.logger.WriteLine("SERVER RESPONSE: Unknown error.", false);
			m_authForm.PushSerialButton(AuthForm.errorSerialNumber);
		} else if(response == "1") {
			World.logger.WriteLine("SERVER RESPONSE: Not initialized.", false);
			m_authForm.PushSerialButton(AuthForm.errorSerialNumber);
		} else if(response == "2") {
			World.logger.WriteLine("SERVER RESPONSE: Invalid serial number.", false);
			m_authForm.PushSerialButton(AuthForm.invalidSerialNumber);
		} else if(response == "3") {
			World.logger.WriteLine("SERVER RESPONSE: Disabled serial number.", false);
			m_authForm.PushSerialButton(AuthForm.disabledSerialNumber);
		} else if(response == "4") {
			World.logger.WriteLine("SERVER RESPONSE: An error occured while trying to send request to server.", false);
			m_authForm.PushSerialButton(AuthForm.errorSerialNumber);
		} else {
			string serialNumber = CheckResponse(response, creationTime);
			// CheckResponse returns an empty string whenever the asset is missing or the payload
			// does not match, which counts as a failure here.
			if(serialNumber == string.Empty) {
				m_authForm.PushSerialButton(AuthForm.errorSerialNumber);
			} else {
				// login
				try {
					// A failed save is only logged; the login below still goes ahead.
					PlayerPrefs.SetString(m_additional, response);
					PlayerPrefs.Save();
				} catch (Exception e) {
					World.logger.WriteLine("EXCEPTION: An error occured while trying to save server response.", false);
					World.logger.WriteLine(e.Message, false);
				}
				
				m_key = Encoding.UTF8.GetBytes(serialNumber);
				
				// The form is removed and World.Handler runs again, as in Init, but now with the
				// key derived from the serial.
				GameObject.Destroy(AuthForm.gameObject);
				World.Handler();
			}
		}
	}
	
	// software age
	private static string software_age () {
		// The value is the creation time of the game executable or bundle for the running
		// platform. In the editor, "house.unity" is appended to dataPath with no separator. Format
		// "u" makes the string culture-independent, and CheckResponse compares it exactly with the
		// signed reply.
		string assetUrl = Application.dataPath;
		if(Application.isEditor) {
			assetUrl += "house.unity";
		} else {
			if(Application.platform == RuntimePlatform.WindowsPlayer) {
				assetUrl += "/../knock.exe";
			} else if(Application.platform == RuntimePlatform.OSXPlayer) {
				assetUrl += "/../../knock.app";
			} else if(Application.platform == RuntimePlatform.LinuxPlayer) {
				assetUrl += "/../knock.x86";
			}
		}
		
		return File.GetCreationTime(assetUrl).ToString("u");
	}
	
	// check signed response
	private static string CheckResponse (string response, string creationTime) {
		string url_path = "Settings/fence";
		// The asset's text is an XOR-wrapped RSA key in XML form, unwrapped by Decrypt below.
		TextAsset bindata = Resources.Load(url_path) as TextAsset;
		if(bindata == null) {
			World.logger.WriteLine("EXCEPTION: File '"+url_path+"' does not exist.", false);
			return string.Empty;
		}
		
		byte[] key = Encoding.UTF8.GetBytes("YOUR_SETTINGS_KEY");
		
		string decrypt = Decrypt(bindata.text, key);
		
		XmlDocument document = new XmlDocument();
		// With no resolver, no external entities or DTDs are fetched while the key XML is parsed.
		document.XmlResolver = null;
		document.LoadXml(decrypt);
		
		// The decoded text must have the form "serial:::installTime". It is accepted only if it
		// splits into exactly two parts and the second equals creationTime character for
		// character.
		string decryptString = RsaDecrypt(response, 2048, document.OuterXml);
		string[] separatingStrings = { ":::" };
		string[] decryptStrings = decryptString.Split(separatingStrings, System.StringSplitOptions.RemoveEmptyEntries);
		if(decryptStrings.Length == 2 && decryptStrings [1] == creationTime) {
			return decryptStrings [0];
		} else {
			World.logger.WriteLine("EXCEPTION: an error occured while trying to check server response.", false);
			return string.Empty;
		}
	}
	
	private static string RsaDecrypt (string data, int keySize, string keyXml) {
		RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(keySize);
		rsa.FromXmlString(keyXml);
		
		// This is the Base64 length of one keySize/8-byte block. For 2048 bits that is 256 bytes;
		// 256 % 3 is 1, so the length is 85*4+4 = 344 characters. Leftover characters beyond whole
		// blocks are ignored.
		int blockLength = keySize / 8 % 3 == 0 ? keySize / 8 / 3 * 4 : ((keySize / 8 / 3) * 4) + 4;
		int blockCount = data.Length / blockLength;
		string result = string.Empty;

		for (int i = 0; i < blockCount; i++) {
			byte[] encrypted = Convert.FromBase64String(data.Substring(blockLength * i, blockLength));
			// Each block's bytes are reversed before OAEP decryption, so the payload must be sent
			// in that reversed order.
			Array.Reverse(encrypted);
			byte[] s = rsa.Decrypt(encrypted, true);
			result += Encoding.UTF8.GetString(s);
		}
		
		return result;
	}
	
	public static string Decrypt (string text, byte[] key) {
		// A 5-character prefix and a 6-character suffix are stripped before Base64 decoding, so
		// text shorter than 11 characters throws.
		text = text.Substring(5);
		text = text.Substring(0, text.Length - 6);
		
		byte[] encryptedText = Convert.FromBase64String(text);
		
		byte[] decryptedText = XOR(encryptedText, key);
		string resultString = Encoding.UTF8.GetString(decryptedText);
				
		return resultString;
	}
	
	private static byte[] XOR (byte[] data, byte[] s) {
		byte[] result = new byte[data.Length];
		for(int i = 0; i < data.Length; i++) {
			// The key repeats cyclically: with a 3-byte key, data byte 4 uses s[1]. An empty key
			// causes a division by zero.
			result[i] = (byte)(data [i] ^ s [i % s.Length]);
		}
		return result;
	}
}
