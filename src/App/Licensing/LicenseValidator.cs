/*
 * Builds, decodes and checks license keys. A key is the fields licenseType, userName, productName,
 * start ticks and signature joined with '|', encrypted with TripleDES in ECB mode under an MD5
 * hash of a fixed passphrase, then Base64-encoded. The three-string constructor stamps a new key
 * with the current time, and the string constructor reverses the process to fill the fields from
 * an existing key. IsKeyValid recomputes the MD5 signature of the three text fields, and
 * IsLicenseActive adds a field check and a 15-day window around startDate. Casts and library calls
 * go through small static helpers that take object parameters.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing;

internal sealed class LicenseValidator : License
{
	/// <summary>
	/// Stays DateTime.MinValue when a key fails to decode, and is reset to it by Dispose.
	/// </summary>
	private DateTime startDate;

	private object userName;

	private object licenseType;

	private object productName;

	private object signature;

	private object licenseKey;

	static LicenseValidator()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal LicenseValidator(string licenseKey)
	{
		// Stored before decoding, so LicenseKey returns the input even if decoding fails.
		this.licenseKey = licenseKey;
		try
		{
			// Decrypt uses the same passphrase as Encrypt, and the part order matches the Join in
			// the three-string constructor: type, user, product, ticks, signature.
			string[] parts = Decrypt(licenseKey, StringDecoder.jt("UwCBKJeBUqZJPK1TYiLWGP==")).Split('|');
			DateTime date = new DateTime(Convert.ToInt64(parts[3]));
			// Every field is assigned only after the tick conversion and the parts[4] read
			// succeed, so a short or malformed key leaves all fields unset rather than half
			// filled; the empty catch swallows that failure.
			signature = parts[4];
			licenseType = parts[0];
			userName = parts[1];
			productName = parts[2];
			startDate = date;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Uses type.Name as the user name, and for licenseType and productName the same two fixed
	/// strings that HasLicenseFields compares against.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal LicenseValidator(Type type)
		: this(StringDecoder.jt("VABSAEkAQQBMAA=="), type.Name, StringDecoder.jt("UwCBKJeBUqZJPK1TYiLWGP=="))
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal LicenseValidator(string licenseType, string userName, string productName)
	{
		this.licenseType = licenseType;
		this.userName = userName;
		this.productName = productName;
		// Must be set before the key is built, because its Ticks are embedded there.
		startDate = GetNow();
		// The parts are joined without a separator, so ("A","BC","D") and ("AB","C","D") give the
		// same signature.
		signature = HashString((string)ConcatParts(licenseType, userName, productName));
		licenseKey = Encrypt(string.Join("|", licenseType, userName, productName, startDate.Ticks, signature), StringDecoder.jt("UwCBKJeBUqZJPK1TYiLWGP=="));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Dispose()
	{
		// licenseKey is left untouched, so LicenseKey still returns it after Dispose.
		startDate = DateTime.MinValue;
		userName = null;
		licenseType = null;
		productName = null;
		signature = null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool IsKeyValid()
	{
		// With null fields, ConcatParts yields "", whose hash is non-null, so the comparison with
		// a null signature returns false.
		return AreEqual(signature, HashString((string)ConcatParts(licenseType, userName, productName)));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool HasLicenseFields()
	{
		return AreEqual(licenseType, StringDecoder.jt("VABSAEkAQQBMAA==")) && AreEqual(productName, StringDecoder.jt("UwCBKJeBUqZJPK1TYiLWGP=="));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool IsLicenseActive()
	{
		if (!HasLicenseFields())
		{
			return false;
		}
		// Returns true when startDate lies in the future.
		if (IsAfter(startDate, GetNow()))
		{
			return true;
		}
		// Otherwise returns true only when strictly more than 15 days have passed: a start 20 days
		// ago gives true, and a start 3 days ago gives false.
		return IsLongerThan(GetElapsed(GetNow(), startDate), new TimeSpan(15, 0, 0, 0));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string HashString(string s)
	{
		using MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		// MD5 yields 16 bytes, so the signature is always a 24-character Base64 string.
		return (string)ToBase64(ComputeHash(md5, GetBytes(GetUtf8Encoding(), s)));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string Encrypt(string text, string key)
	{
		TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		string result;
		try
		{
			// The 16-byte MD5 digest serves as a two-key TripleDES key.
			SetKey(tripleDes, ComputeHash(md5, GetBytes(GetUtf8Encoding(), key)));
			SetCipherMode(tripleDes, CipherMode.ECB);
			byte[] bytes = GetBytes(GetUtf8Encoding(), text);
			result = (string)ToBase64(TransformFinal(CreateEncryptor(tripleDes), bytes, 0, bytes.Length));
		}
		finally
		{
			if (md5 != null)
			{
				DisposeObject(md5);
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string Decrypt(string text, string key)
	{
		TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		string result;
		try
		{
			SetKey(tripleDes, ComputeHash(md5, GetBytes(GetUtf8Encoding(), key)));
			SetCipherMode(tripleDes, CipherMode.ECB);
			byte[] bytes = FromBase64(text);
			// A wrong passphrase or corrupted text makes FromBase64 or TransformFinal throw, and
			// the string constructor catches that.
			result = (string)GetUtf8String(GetUtf8Encoding(), TransformFinal(CreateDecryptor(tripleDes), bytes, 0, bytes.Length));
		}
		finally
		{
			if (md5 != null)
			{
				DisposeObject(md5);
			}
		}
		return result;
	}

	public override string LicenseKey
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return (string)licenseKey;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal DateTime GetStartDate()
	{
		return startDate;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetUserName()
	{
		return (string)userName;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetLicenseType()
	{
		return (string)licenseType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetProductName()
	{
		return (string)productName;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal string GetSignature()
	{
		return (string)signature;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatParts(object first, object second, object third)
	{
		// Null arguments concatenate as empty strings.
		return (string)first + (string)second + (string)third;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AreEqual(object first, object second)
	{
		// Compares string values; two nulls are equal, and null against any string is not.
		return (string)first == (string)second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DateTime GetNow()
	{
		// Local time, so the ticks stored in keys are local-time ticks.
		return DateTime.Now;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsAfter(DateTime first, DateTime second)
	{
		return first > second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static TimeSpan GetElapsed(DateTime end, DateTime start)
	{
		return end - start;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsLongerThan(TimeSpan first, TimeSpan second)
	{
		return first > second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUtf8Encoding()
	{
		return Encoding.UTF8;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] GetBytes(object encoding, object text)
	{
		return ((Encoding)encoding).GetBytes((string)text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] ComputeHash(object algorithm, byte[] data)
	{
		return ((HashAlgorithm)algorithm).ComputeHash(data);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ToBase64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeObject(object value)
	{
		((IDisposable)value).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetKey(object algorithm, byte[] key)
	{
		((SymmetricAlgorithm)algorithm).Key = key;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetCipherMode(object algorithm, CipherMode mode)
	{
		((SymmetricAlgorithm)algorithm).Mode = mode;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateEncryptor(object algorithm)
	{
		return ((SymmetricAlgorithm)algorithm).CreateEncryptor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] TransformFinal(object transform, byte[] input, int offset, int count)
	{
		return ((ICryptoTransform)transform).TransformFinalBlock(input, offset, count);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] FromBase64(object text)
	{
		return Convert.FromBase64String((string)text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateDecryptor(object algorithm)
	{
		return ((SymmetricAlgorithm)algorithm).CreateDecryptor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUtf8String(object encoding, byte[] bytes)
	{
		return ((Encoding)encoding).GetString(bytes);
	}
}
