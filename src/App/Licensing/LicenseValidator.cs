using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace App.Licensing;

internal sealed class LicenseValidator : License
{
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
		this.licenseKey = licenseKey;
		try
		{
			string[] parts = Decrypt(licenseKey, StringDecoder.jt("UwBLAEkATgBTAE8ARgBUAA==")).Split('|');
			DateTime date = new DateTime(Convert.ToInt64(parts[3]));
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

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal LicenseValidator(Type type)
		: this(StringDecoder.jt("VABSAEkAQQBMAA=="), type.Name, StringDecoder.jt("UwBLAEkATgBTAE8ARgBUAA=="))
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal LicenseValidator(string licenseType, string userName, string productName)
	{
		this.licenseType = licenseType;
		this.userName = userName;
		this.productName = productName;
		startDate = GetNow();
		signature = HashString((string)ConcatParts(licenseType, userName, productName));
		licenseKey = Encrypt(string.Join("|", licenseType, userName, productName, startDate.Ticks, signature), StringDecoder.jt("UwBLAEkATgBTAE8ARgBUAA=="));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Dispose()
	{
		startDate = DateTime.MinValue;
		userName = null;
		licenseType = null;
		productName = null;
		signature = null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool IsKeyValid()
	{
		return AreEqual(signature, HashString((string)ConcatParts(licenseType, userName, productName)));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool HasLicenseFields()
	{
		return AreEqual(licenseType, StringDecoder.jt("VABSAEkAQQBMAA==")) && AreEqual(productName, StringDecoder.jt("UwBLAEkATgBTAE8ARgBUAA=="));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal bool IsLicenseActive()
	{
		if (!HasLicenseFields())
		{
			return false;
		}
		if (IsAfter(startDate, GetNow()))
		{
			return true;
		}
		return IsLongerThan(GetElapsed(GetNow(), startDate), new TimeSpan(15, 0, 0, 0));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string HashString(string s)
	{
		using MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
		byte[] input = ComputeHash2(mD5CryptoServiceProvider, GetBytes2(GetUtf8Encoding(), s));
		return (string)ToBase64(input);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string Encrypt(string text, string key)
	{
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
		string result;
		try
		{
			SetKey(tripleDESCryptoServiceProvider, ComputeHash2(mD5CryptoServiceProvider, GetBytes2(GetUtf8Encoding(), key)));
			SetCipherMode(tripleDESCryptoServiceProvider, CipherMode.ECB);
			byte[] array = GetBytes2(GetUtf8Encoding(), text);
			result = (string)ToBase64(TransformFinal(CreateEncryptor2(tripleDESCryptoServiceProvider), array, 0, array.Length));
		}
		finally
		{
			if (mD5CryptoServiceProvider != null)
			{
				DisposeObject(mD5CryptoServiceProvider);
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private string Decrypt(string text, string key)
	{
		TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
		MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
		string result;
		try
		{
			SetKey(tripleDESCryptoServiceProvider, ComputeHash2(mD5CryptoServiceProvider, GetBytes2(GetUtf8Encoding(), key)));
			SetCipherMode(tripleDESCryptoServiceProvider, CipherMode.ECB);
			byte[] array = FromBase64(text);
			result = (string)GetUtf8String(GetUtf8Encoding(), TransformFinal(CreateDecryptor2(tripleDESCryptoServiceProvider), array, 0, array.Length));
		}
		finally
		{
			if (mD5CryptoServiceProvider != null)
			{
				DisposeObject(mD5CryptoServiceProvider);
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
	internal static object ConcatParts(object A_0, object A_1, object A_2)
	{
		return (string)A_0 + (string)A_1 + (string)A_2;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AreEqual(object A_0, object A_1)
	{
		return (string)A_0 == (string)A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DateTime GetNow()
	{
		return DateTime.Now;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsAfter(DateTime A_0, DateTime A_1)
	{
		return A_0 > A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static TimeSpan GetElapsed(DateTime A_0, DateTime A_1)
	{
		return A_0 - A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsLongerThan(TimeSpan A_0, TimeSpan A_1)
	{
		return A_0 > A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUtf8Encoding()
	{
		return Encoding.UTF8;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] GetBytes2(object A_0, object A_1)
	{
		return ((Encoding)A_0).GetBytes((string)A_1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] ComputeHash2(object A_0, byte[] A_1)
	{
		return ((HashAlgorithm)A_0).ComputeHash(A_1);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ToBase64(byte[] A_0)
	{
		return Convert.ToBase64String(A_0);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void DisposeObject(object A_0)
	{
		((IDisposable)A_0).Dispose();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetKey(object A_0, byte[] A_1)
	{
		((SymmetricAlgorithm)A_0).Key = A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetCipherMode(object A_0, CipherMode A_1)
	{
		((SymmetricAlgorithm)A_0).Mode = A_1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateEncryptor2(object A_0)
	{
		return ((SymmetricAlgorithm)A_0).CreateEncryptor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] TransformFinal(object A_0, byte[] A_1, int A_2, int A_3)
	{
		return ((ICryptoTransform)A_0).TransformFinalBlock(A_1, A_2, A_3);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte[] FromBase64(object A_0)
	{
		return Convert.FromBase64String((string)A_0);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object CreateDecryptor2(object A_0)
	{
		return ((SymmetricAlgorithm)A_0).CreateDecryptor();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUtf8String(object A_0, byte[] A_1)
	{
		return ((Encoding)A_0).GetString(A_1);
	}
}
