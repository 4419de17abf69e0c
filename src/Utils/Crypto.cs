/*
 * Saves an object as DES-encrypted XML in a file, and reads such files back either as decrypted
 * XML text or as a deserialized object of a given type. The public SaveFile and LoadFile overloads
 * build a DES provider whose key and IV both come from the ASCII bytes of SECRET_KEY. They hand
 * that provider to the stream methods, which chain file, crypto and XML or text streams. A file
 * can be read back only with the same bytes it was written with. Errors inside the serialize or
 * read step are logged rather than thrown, while errors opening the file still propagate.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

using System.Security;
using System.Security.Cryptography;

using Veltafen.Client.HandTalk.Managers;

namespace Veltafen.Client.HandTalk.Utils
{
	[Obfuscation(Exclude=true)]
	/// <summary>
	/// Crypto는 class를 정의하고, 파일로 저장하고 호출하는 암호화 모듈
	/// Usage :
	/// Crypto crypto = new Crypto();
	/// crypto.SaveFile("./output.txt", cryptoClass);
	///
	/// cryptoClass = crypto.LoadFile("./output.txt", typeof(CryptoClass)) as CryptoClass;
	/// </summary>
	public class Crypto : IDisposable
	{
		/// <summary>
		/// Used as both the DES key and IV, so its ASCII form must be exactly eight bytes, the only
		/// size DES accepts.
		/// </summary>
		string				SECRET_KEY;
		public Crypto()
		{
			SECRET_KEY = "KEY_HERE";
		}

		public void Dispose()
		{
			// After Dispose the key is null and any later Save or Load call throws from GetBytes.
			SECRET_KEY = null;
		}

		public	void SaveFile(string path, object obj)
		{
			using (DESCryptoServiceProvider key = new DESCryptoServiceProvider())
			{
				key.Key = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY); // 파일 디크립션이나 인크립션 시 사용되는 암호화 키이다.
				key.IV = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY);

				SerializeEncryptObject(path, obj, obj.GetType (), key);
				// Clears the key material from the provider before it is disposed.
				key.Clear ();
			}
		}

		public	string LoadFile(string path)
		{
			using (DESCryptoServiceProvider key = new DESCryptoServiceProvider())
			{
				key.Key = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY);
				key.IV = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY);

				var result = LoadXmlFromEncryptFile(path, key);
				key.Clear ();

				return result;
			}
		}
		public object	LoadFile(string path, Type type)
		{
			using (DESCryptoServiceProvider key = new DESCryptoServiceProvider())
			{
				key.Key = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY); // 파일 디크립션이나 인크립션 시 사용되는 암호화 키이다.
				key.IV = System.Text.Encoding.ASCII.GetBytes(SECRET_KEY);

				var result = DeserializeDecryptObject(path, type, key);
				key.Clear ();

				return result;
			}
		}

		public void			SerializeEncryptObject(string path, object obj, Type type, SymmetricAlgorithm key)
		{
			// FileMode.Create replaces any existing file at path before anything is written.
			using (FileStream saveFileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
			using (CryptoStream encryptedFileStream = new CryptoStream(saveFileStream, key.CreateEncryptor(), CryptoStreamMode.Write))
			using (XmlWriter writer = XmlWriter.Create(encryptedFileStream, 
				                          new XmlWriterSettings() { OmitXmlDeclaration = true, Indent = false })) 
			{ 
				try
				{
					var xs = new XmlSerializer(type);
					// XmlSerializer needs a public type with a parameterless constructor; a
					// failure here is only logged.
					xs.Serialize(writer, obj);
				} catch (Exception e)
				{
					LogMng.Log (e.ToString ());
				}
				finally
				{
					// Closing the writer first flushes it into the CryptoStream so the final
					// padded block reaches the file.
					writer.Close();
					encryptedFileStream.Close();
					saveFileStream.Close();
				}
			} 
		} 

		public string		LoadXmlFromEncryptFile(string path, SymmetricAlgorithm key) 
		{
			using (FileStream loadFileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (CryptoStream decryptedFileStream = new CryptoStream (loadFileStream, key.CreateDecryptor (), CryptoStreamMode.Read))
			using (StreamReader reader = new StreamReader (decryptedFileStream, System.Text.Encoding.UTF8)) 
			{
				try
				{
					// Returns the whole decrypted text; a wrong key or corrupt file makes
					// decryption throw, which is logged and falls through to the empty string
					// below.
					return reader.ReadToEnd();
				} catch (Exception e)
				{
					LogMng.Log (e.ToString ());
				}
				finally
				{
					reader.Close ();
					decryptedFileStream.Close ();
					loadFileStream.Close ();
				}
			}

			// Reached only when reading failed.
			return string.Empty;
		} 

		public object		DeserializeDecryptObject(string path, Type type, SymmetricAlgorithm key) 
		{
			using (FileStream loadFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (CryptoStream decryptedFileStream = new CryptoStream(loadFileStream, key.CreateDecryptor(), CryptoStreamMode.Read))
			using (StreamReader reader = new StreamReader(decryptedFileStream, System.Text.Encoding.UTF8)) 
			{
				try
				{
					var xs = new XmlSerializer(type); //Load Custom Serializer 

					// The type must match the one used in SaveFile; on any failure the method logs
					// and returns null.
					return xs.Deserialize(reader);
				} catch (Exception e)
				{
					LogMng.Log (e.ToString ());
				}
				finally
				{
					reader.Close();
					decryptedFileStream.Close();
					loadFileStream.Close();
				}
			}

			return null;
		}
	}
}
