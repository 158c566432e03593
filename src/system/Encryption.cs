/*
 * Provides RSA and AES helpers. The RSA methods work in fixed-size blocks: encryption uses OAEP
 * padding with a provider built fresh from the public key on each call. Every decryption overload
 * shares one private-key provider held in a static field and built on the first call. The AES
 * methods derive a key from a shared secret and a fixed salt. EncryptAES output, once
 * Base64-decoded, holds a 4-byte IV length, the IV and the ciphertext, which is the layout
 * DecryptAES reads back. The RSA decrypt overloads log any failure and return null instead of
 * throwing.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Collections;

namespace telvelio.system
{
	internal static class Encryption
	{
		/// <summary>
		/// Built by whichever DecryptRSA overload runs first, from that call's privateKey and
		/// keyLength; later calls reuse it and ignore their privateKey argument, though their
		/// keyLength still sets the block size.
		/// </summary>
		private static RSACryptoServiceProvider privateProvider = null;

		/// <summary>
		/// XML key text read by FromXmlString in the two single-argument encrypt methods, which
		/// both pass a size of 1024 bits.
		/// </summary>
		public static string PublicKey
		{
			get { return "<RSAKeyValue><Modulus>hIPhBglVg+p4y8cZ2PWDhnWf/1FaWyLRSEz5OILt+Zh47sLNMLnonNnuUJZbGJmpPeRgvRZ/BHvtsq4LlvlbWQJlrImrZFYmmrXXG282a1QMaJXN9x9slCnlZCecGa28lSwoxPYWR5OqVWYb0BkCR+BUJ2KMmrz0GhoNu3DFL9c=</Modulus><Exponent>EQ==</Exponent></RSAKeyValue>"; }
		}

		public static string EncryptRSA(byte[] data)
		{
			return Convert.ToBase64String(EncryptRSA(data, PublicKey, 1024));
		}

		public static byte[] EncryptRASToBytes(byte[] data)
		{
			return EncryptRSA(data, PublicKey, 1024);
		}

		/// <summary>
		/// Input is cut into blocks of keySize - 42 bytes, the most that one RSA block holds with
		/// OAEP SHA-1 padding; at 1024 bits that is 128 - 42 = 86. Each block encrypts to 128
		/// bytes, so 100 input bytes become blocks of 86 and 14 bytes and 256 output bytes.
		/// </summary>
		public static byte[] EncryptRSA(byte[] data, string publicKey, int dwKeySize = 1024)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(dwKeySize))
			{
				rsa.FromXmlString(publicKey);
				int keySize = dwKeySize / 8;
				int bufferSize = keySize - 42;

				int dataSize = data.Length;
				int chunkCount = dataSize / bufferSize;

				using (MemoryStream writeStream = new MemoryStream())
				{
					// The loop runs chunkCount + 1 times, so the last pass takes the remainder;
					// when the length is an exact multiple of the block size, or zero, that pass
					// encrypts an empty block. For example, 172 bytes yield three 128-byte blocks.
					for (int i = 0; i <= chunkCount; i++)
					{
						byte[] chunkData = new byte[dataSize - bufferSize * i > bufferSize ? bufferSize : dataSize - bufferSize * i];
						Buffer.BlockCopy(data, bufferSize * i, chunkData, 0, chunkData.Length);
						byte[] encryptBytes = rsa.Encrypt(chunkData, true);
						writeStream.Write(encryptBytes, 0, encryptBytes.Length);
					}
					return writeStream.ToArray();
				}
			}
		}

		/// <summary>
		/// Decrypts length / (keyLength / 8) whole blocks from the stream; with 1024 bits and
		/// length 300, two 128-byte blocks are read and the remaining 44 bytes stay unread. The
		/// returned stream is rewound to position 0 and belongs to the caller.
		/// </summary>
		public static MemoryStream DecryptRSA(Stream data, int length, string privateKey, int keyLength = 1024)
		{
			try
			{
                if (privateProvider == null)
                {
                    privateProvider = new RSACryptoServiceProvider(keyLength);
                    privateProvider.FromXmlString(privateKey);
                }
                RSACryptoServiceProvider rsa = privateProvider;

				int keySize = keyLength / 8;
				int chunkCount = length / keySize;

				MemoryStream readStream = new MemoryStream();

				byte[] chunkData = new byte[keySize];
				for (int i = 0; i < chunkCount; i++)
				{
					// Reads a full block even when the stream returns it in parts; a stream that
					// ends within a block throws.
					data.ReadExactly(chunkData, 0, chunkData.Length);
					byte[] decryptBytes = rsa.Decrypt(chunkData, true);
					readStream.Write(decryptBytes, 0, decryptBytes.Length);
				}
				readStream.Position = 0;
				return readStream;
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
				EH.Handle(ex, typeof(Encryption));
				// Any failure, such as bad padding, a wrong key or a stream that ends early,
				// yields null, so callers must check the result.
				return null;
			}			
		}	

		public static byte[] DecryptRSA(byte[] data, string privateKey, int keyLength = 1024)
		{
			try
			{
                if (privateProvider == null)
                {
                    privateProvider = new RSACryptoServiceProvider(keyLength);
                    privateProvider.FromXmlString(privateKey);
                }
                RSACryptoServiceProvider rsa = privateProvider;

				int keySize = keyLength / 8;
				// Trailing bytes that do not fill a whole block are not decrypted; for example,
				// 300 bytes give two blocks.
				int chunkCount = data.Length / keySize;

				using (MemoryStream readStream = new MemoryStream())
				{
					byte[] chunkData = new byte[keySize];
					for (int i = 0; i < chunkCount; i++)
					{
						Buffer.BlockCopy(data, i * keySize, chunkData, 0, chunkData.Length);
						byte[] decryptBytes = rsa.Decrypt(chunkData, true);
						readStream.Write(decryptBytes, 0, decryptBytes.Length);
					}
					readStream.Position = 0;
					return readStream.ToArray();
				}
			}
			catch(Exception ex)
			{
				EH.Handle(ex, typeof(Encryption));
				Console.WriteLine(ex.ToString());
				return null;
			}			
		}

		public static byte[] DecryptRSA(string data, string privateKey, int keyLength = 1024)
		{
			try
			{
                if (privateProvider == null)
                {
                    privateProvider = new RSACryptoServiceProvider(keyLength);
                    privateProvider.FromXmlString(privateKey);
                }
                RSACryptoServiceProvider rsa = privateProvider;

                // Length of one Base64-encoded block, at 4 characters per 3 bytes rounded up; 128
                // bytes give 42 * 4 + 4 = 172 characters. The input must be such blocks, each
                // encoded on its own and then concatenated.
                int encodedBlockSize = keyLength / 8 % 3 != 0 ? keyLength / 8 / 3 * 4 + 4 : keyLength / 8 / 3 * 4;
				int chunkCount = data.Length / encodedBlockSize;

				ArrayList list = new ArrayList();
				for (int i = 0; i < chunkCount; i++)
				{
					byte[] encryptBytes = Convert.FromBase64String(data.Substring(encodedBlockSize * i, encodedBlockSize));
					list.AddRange(rsa.Decrypt(encryptBytes, true));
				}
				// The ArrayList holds boxed bytes, and ToArray with typeof(byte) turns them back
				// into a byte array.
				return (byte[])list.ToArray(typeof(byte));
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
				EH.Handle(ex, typeof(Encryption));
				return null;
			}	
		}

		/// <summary>
		/// Null or empty text or secret throws ArgumentNullException before any key work is done.
		/// </summary>
		public static string EncryptAES(string plainText, string sharedSecret)
		{
			if (string.IsNullOrEmpty(plainText))
			{
				throw new ArgumentNullException("plainText");
			}
			if (string.IsNullOrEmpty(sharedSecret))
			{
				throw new ArgumentNullException("sharedSecret");
			}

			string outStr = null;                       // Encrypted string to return
			RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

			try
			{
				// Rfc2898DeriveBytes is PBKDF2; the same secret and salt always yield the same
				// bytes, and that is how DecryptAES rebuilds this key.
				using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt))
				{
					aesAlg = new RijndaelManaged();
					// RijndaelManaged defaults to a 256-bit key, so 32 derived bytes form the key;
					// the IV is the random one the new object generated.
					aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

					// Create an encryptor to perform the stream transform.
					using (ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
					{
						using (MemoryStream msEncrypt = new MemoryStream())
						{
							// Writes the IV length as 4 bytes in the machine's byte order, then
							// the IV itself, so DecryptAES can recover the IV with ReadByteArray.
							msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4);
							msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

							// Create the streams used for encryption.
							using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
							{
								using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
								{
									//Write all data to the stream.
									swEncrypt.Write(plainText);
								}
							}
							// Runs after the CryptoStream is disposed, because disposal writes the
							// final padded block; reading the buffer earlier would miss it.
							outStr = Convert.ToBase64String(msEncrypt.ToArray());
						}
					}
				}
			}
			finally
			{
				// Clear the RijndaelManaged object.
				if (aesAlg != null)
				{
					aesAlg.Clear();
					aesAlg.Dispose();
				}
			}

			// Return the encrypted bytes from the memory stream. 
			return outStr;
		}

		public static string DecryptAES(string cipherText, string sharedSecret)
		{
			if (string.IsNullOrEmpty(cipherText))
			{
				throw new ArgumentNullException("cipherText");
			}
			if (string.IsNullOrEmpty(sharedSecret))
			{
				throw new ArgumentNullException("sharedSecret");
			}

			RijndaelManaged aesAlg = null;				// RijndaelManaged object used to decrypt the data.
			string plaintext = null;					// Declare the string used to hold the decrypted text.
		
			try
			{
				using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt))
				{
					// Convert the ciphertext string into a byte array.
					byte[] cipherBytes = Convert.FromBase64String(cipherText);

					using (MemoryStream msDecrypt = new MemoryStream(cipherBytes))
					{
						//Create a RijndaelManaged object
						//with the specified key and IV.
						aesAlg = new RijndaelManaged();
						aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
					
						// Reads the length-prefixed IV and leaves msDecrypt positioned at the
						// ciphertext, which the CryptoStream then reads from.
						aesAlg.IV = ReadByteArray(msDecrypt);

						// Create a decrytor to perform the stream transform.
						using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
						{
							// Create the streams used for decryption.
							using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
							{
								using (StreamReader srDecrypt = new StreamReader(csDecrypt))
								{
									// Read the decrypted bytes from the decrypting stream and place them in a string.
									plaintext = srDecrypt.ReadToEnd();
								}
							}
						}
					}
				}
			}
			finally
			{
				// Clear the RijndaelManaged object.
				if (aesAlg != null)
				{
					aesAlg.Clear();
					aesAlg.Dispose();
				}
			}

			return plaintext;
		}

		/// <summary>
		/// Uses a single Read call for each part, so a stream that returns fewer bytes than
		/// requested throws SystemException. The 4-byte prefix, in machine byte order, sets the
		/// buffer size.
		/// </summary>
		private static byte[] ReadByteArray(Stream s)
		{
			byte[] rawLength = new byte[sizeof(int)];
			if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
			{
				throw new System.SystemException("Stream did not contain properly formatted byte array");
			}

			byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
			if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
			{
				throw new System.SystemException("Did not read byte array properly");
			}
			return buffer;
		}

		/// <summary>
		/// Fixed salt used by both EncryptAES and DecryptAES; both sides must derive with the same
		/// bytes, or decryption fails.
		/// </summary>
		static byte[] _salt = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
	}
}
