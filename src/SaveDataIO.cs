/*
 * Stores any JsonUtility-serializable object as an AES-encrypted file. Save turns the object into
 * UTF-8 JSON, encrypts it and overwrites the file. Load reads the whole file, decrypts it and
 * parses it back. Both catch every exception, log it as a warning and report failure by returning
 * false.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Assertions;
using Version = System.Int32;

/// <summary>SaveData以下の各データクラスからjsonデータに関する管理を行う</summary>
public static class SaveDataIO
{
	static readonly Version SaveVersion = 5; // 暗号化関連以外を変更したら増やす
	/// <summary>
	/// The key changes with SaveVersion, so a file written under another SaveVersion is decrypted
	/// with a different key. The key must encode to 32 UTF-8 bytes for the 256-bit key size, and
	/// AesIV must encode to 16 bytes for the 128-bit block.
	/// </summary>
	static readonly string AesKey = "PLACEHOLDER_AES_KEY_00000000" + SaveVersion.ToString( "D4" );
	static readonly string AesIV = "PLACEHOLDER_IV16";

	public static bool Save<T>( string filename, T obj ) where T : class
	{
		try
		{
			var jsonStr = JsonUtility.ToJson( obj );
			var jsonBytes = Encoding.UTF8.GetBytes( jsonStr );
			byte[] encryptedBytes;

			Encrypt( jsonBytes, out encryptedBytes );

			// FileMode.Create truncates an existing file, so a save always replaces the previous
			// contents.
			using var fs = new FileStream( FriendsUtil.MakePath( filename ), FileMode.Create, FileAccess.Write );
			fs.Write( encryptedBytes, 0, encryptedBytes.Length );
			return true;
		}
		catch( System.Exception e )
		{
			Debug.LogWarning( e );
		}
		return false;
	}

	public static bool Load<T>( string filename, out T obj ) where T : class
	{
		// Cleared first so the out value is null on every failed path.
		obj = null;

		if( IsExists( filename ) == false )
		{
			return false;
		}

		try
		{
			using var fs = new FileStream( FriendsUtil.MakePath( filename ), FileMode.Open, FileAccess.Read );
			using var ms = new MemoryStream();

			var buffer = new byte[4096];
			int size;
			while((size = fs.Read(buffer, 0, 4096)) > 0)
			{
				ms.Write( buffer, 0, size );
			}

			var srcBytes = ms.ToArray();
			byte[] decryptedBytes;
			Decrypt( srcBytes, out decryptedBytes );

			var jsonStr = Encoding.UTF8.GetString( decryptedBytes );
			obj = JsonUtility.FromJson<T>( jsonStr );
		}
		catch( System.Exception e )
		{
			Debug.LogWarning( e );
		}
		// True only when parsing produced an object; a missing file or any thrown exception leaves
		// obj null.
		return obj != null;
	}

	public static void Delete( string filename )
	{
		if( IsExists( filename ) )
		{
			File.Delete( FriendsUtil.MakePath( filename ) );
		}
	}

	public static bool IsExists( string filename )
	{
		return File.Exists( FriendsUtil.MakePath( filename ) );

	}

	static void Encrypt( byte[] src, out byte[] dst )
	{
		dst = null;
		using var aes = new RijndaelManaged();
		aes.Padding = PaddingMode.PKCS7;
		aes.Mode = CipherMode.CBC;
		aes.KeySize = 256;
		aes.BlockSize = 128;
		var key = Encoding.UTF8.GetBytes( AesKey );
		var iv = Encoding.UTF8.GetBytes( AesIV );
		using var des = aes.CreateEncryptor( key, iv );
		using var ms = new MemoryStream();
		using var cs = new CryptoStream( ms, des, CryptoStreamMode.Write );

		cs.Write( src, 0, src.Length );
		cs.FlushFinalBlock();
		dst = ms.ToArray();
	}

	/// <summary>
	/// Must use the same padding, mode, sizes, key and IV as Encrypt, or decryption will not
	/// reproduce the saved bytes.
	/// </summary>
	static void Decrypt( byte[] src, out byte[] dst )
	{
		dst = new byte[src.Length];
		using var aes = new RijndaelManaged();
		aes.Padding = PaddingMode.PKCS7;
		aes.Mode = CipherMode.CBC;
		aes.KeySize = 256;
		aes.BlockSize = 128;
		var key = Encoding.UTF8.GetBytes( AesKey );
		var iv = Encoding.UTF8.GetBytes( AesIV );
		using var des = aes.CreateDecryptor( key, iv );
		using var ms = new MemoryStream( src );
		using var cs = new CryptoStream( ms, des, CryptoStreamMode.Read );

		// One Read can stop before the last block, so it reads on to the end of the stream.
		cs.ReadAtLeast( dst, dst.Length, false );
	}
}
