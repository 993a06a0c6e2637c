/*
 * Keeps named float and int values only as encrypted text in its tables. Set formats the number
 * with the invariant culture, encrypts it and stores the Base64 result, while Get and AddTo
 * decrypt and parse it back. Floats and ints live in separate tables, so one name can hold one of
 * each. A single shared instance is reached through Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

namespace TorroNor{
	public class SafeMemory     
	{

		public SafeMemory ()
		{
		}
		
		// Safe (but temporary) memory held via hashtables
	    static string k1 =  "1234567812345678" ; 
	    /// <summary>
	    /// k1 supplies the 16-byte IV and k2 the 32-byte key. Both are read as ASCII, one byte per
	    /// character, on every call.
	    /// </summary>
	    static string k2 =  "12345678123456781234567812345678" ; 
		
		Hashtable hashFloats = new Hashtable();
	 	Hashtable hashInts = new Hashtable();
		
		public static SafeMemory _instance;
		
		/// <summary>
		/// Created on first access; after that the same object is returned.
		/// </summary>
		public static SafeMemory Instance 
		{
			get 
			{ 
				return createInstance();
			}
		}
		
		// Singleton pattern
		public static SafeMemory createInstance()
		{
			if (_instance == null)
			{
				_instance = new SafeMemory();
			}
			
			return _instance;
		}
		
		
		
		/// <summary>
		/// A missing name is simply set. Otherwise the stored value is decrypted, parsed, added to,
		/// stored again and returned.
		/// </summary>
		public float AddToFloat(string name, float value)
		{
			if (hashFloats[name] == null) 
			{
				return SetFloat(name, value);
			}
				
			string tmp = Decrypt( (hashFloats[name]).ToString() );
				
			float currentStat = float.Parse(tmp, NumberFormatInfo.InvariantInfo);
			
			return SetFloat(name, (currentStat + value)); // Return the new value
		}
	
		public float SetFloat(string name, float value)
		{
			hashFloats[name] = Encrypt( (value).ToString(NumberFormatInfo.InvariantInfo) ); 
			return value;
		}
		
		public float GetFloat(string name)
		{
			string state = (string) hashFloats[name];
			
			if (!String.IsNullOrEmpty(state)) 
			{
				return float.Parse( Decrypt(state), NumberFormatInfo.InvariantInfo);
			}
			
			return 0; // Don't return null, as safe memory is worthless if it breaks.   Nb 0 can be returned for any type of call
			
		}
		
		/// <summary>
		/// Example: SetInt("lives", 3) followed by AddToInt("lives", 2) decrypts "3", then stores
		/// and returns 5.
		/// </summary>
		public int AddToInt(string name, int value)
		{
			if (hashInts[name] == null) 
			{
				return SetInt(name, value);
			}
				
			string tmp = Decrypt( (hashInts[name]).ToString() );
			
			// Return value
			int currentStat = int.Parse(tmp, NumberFormatInfo.InvariantInfo);
			
			return SetInt(name, (currentStat + value)); // Return the new value
		}
		
		public int SetInt(string name, int value)
		{
			hashInts[name] = Encrypt( (value).ToString(NumberFormatInfo.InvariantInfo) );
			return value;
		}
		
		public int GetInt(string name)
		{
			string state = (string) hashInts[name];
			
			if (!String.IsNullOrEmpty(state)) 
			{
				return int.Parse( Decrypt(state), NumberFormatInfo.InvariantInfo);
			}
			
			return 0; // Don't return null, as safe memory is worthless if it breaks.   Nb 0 can be returned for any type of call
		}
		
		
		
	   /// <summary>
	   /// A fresh Rijndael object with the fixed IV and key is built on each call, so the same
	   /// number always gives the same Base64 text. The string is encoded as UTF-16, so "5" becomes
	   /// 2 bytes, is padded by PKCS7 to one 16-byte block and gives 24 Base64 characters. Empty
	   /// input returns empty, which Get treats like a missing entry and answers with 0.
	   /// </summary>
	   private static string Encrypt( string data ) 
	   {
			
			if (String.IsNullOrEmpty(data)) 
			{
				return "";
			}
			
			Rijndael rij = Rijndael.Create() ; 
			rij.Padding = PaddingMode.PKCS7 ; 
			rij.IV = Encoding.ASCII.GetBytes(k1) ; 
			rij.Key = Encoding.ASCII.GetBytes(k2) ; 
			byte[] bytes = Encoding.Unicode.GetBytes(data) ;
			MemoryStream memstream = new MemoryStream() ; 
			CryptoStream crystream = new CryptoStream( memstream , rij.CreateEncryptor() , CryptoStreamMode.Write ) ; 
			crystream.Write( bytes , 0 , bytes.Length ) ; 
			crystream.FlushFinalBlock() ; 
			crystream.Close() ; 
			byte[] encrypted = memstream.ToArray() ; 
			memstream.Close() ; 
			
			return Convert.ToBase64String(encrypted);
			
	    }
	
	
	   private static string Decrypt( string data ) 
	   {
			if (String.IsNullOrEmpty(data)) 
			{
				return "";
			}
			
			byte[] bytes = Convert.FromBase64String(data); // Convert encyrpted string to byte array
			
			// Input under 8 bytes is rejected before decryption. Other malformed input surfaces as
			// exceptions from Base64 decoding or from FlushFinalBlock.
			if (bytes.Length < 8)
			{ 
				throw new System.ArgumentException("Invalid input data");
			}
			
			Rijndael rij = Rijndael.Create() ; 
			rij.Padding = PaddingMode.PKCS7 ; 
			rij.IV = Encoding.ASCII.GetBytes(k1) ; 
			rij.Key = Encoding.ASCII.GetBytes(k2) ; 
			MemoryStream memstream = new MemoryStream() ; 
			CryptoStream crystream = new CryptoStream( memstream , rij.CreateDecryptor() , CryptoStreamMode.Write ) ; 
			crystream.Write( bytes , 0 , bytes.Length ) ; 
			crystream.FlushFinalBlock() ; 
			crystream.Close() ; 
			byte[] decrypted = memstream.ToArray() ; 
			memstream.Close() ; 
			// Decoded as UTF-16 to match Encrypt.
			return Encoding.Unicode.GetString( decrypted ) ; // Convert back to string
			
	    }
	}
}
