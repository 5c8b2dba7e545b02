/*
 * String transforms: Deflate compression to Base64, and a shuffle-then-AES pair (Encrypto and
 * Decrypto) built on Encrypt and Decrypt. There is also a second AES-128 pair whose key and IV
 * both come from strIV, HTML-style escaping, and SHA-256 hex hashing. Encrypto output must go back
 * through Decrypto, because only Decrypto undoes the part shuffle. Encrypt and Decrypt derive the
 * same 256-bit key from strPassword on every call.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices.JavaScript;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES 암호화 클래스
/// 암호화 키, 백터 값을 미리 설정해 주어 구축하기 편리함
/// </summary>
public class Crypto
{
    /// <summary>
    /// One random character from this set is put in front before shuffling and removed again by
    /// Decrypto, so equal inputs give different ciphertexts.
    /// </summary>
    private const string prefixChars = "1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>
    /// One SHA256 instance is reused by every SHA256Hash call on this object.
    /// </summary>
    private SHA256 sha = new SHA256Managed();

    const string strPassword = "PASSWORD_PLACEHOLDER";
    const string strIV = "IV_PLACEHOLDER16";

    private const int keysize = 256;

    public string Compress(string text)
    {
        // Encoding.Unicode is UTF-16 little-endian, so Decompress must decode with the same
        // encoding.
        var bytes = Encoding.Unicode.GetBytes(text);
        byte[] mybyte;
        using (var ms = new MemoryStream())
        {
            // The DeflateStream must be disposed before ms.ToArray so the last compressed block is
            // written.
            using (var zipStream = new DeflateStream(ms, CompressionMode.Compress))
            {
                zipStream.Write(bytes, 0, bytes.Length);
            }

            mybyte = ms.ToArray();
        }

        return Convert.ToBase64String(mybyte);
    }

    public string Decompress(string text)
    {
        var result = new MemoryStream();
        byte[] bytes = Convert.FromBase64String(text);
        using (var ms = new MemoryStream(bytes))
        {
            using (var zip = new DeflateStream(ms, CompressionMode.Decompress))
            {
                zip.CopyTo(result);
                zip.Close();
            }
        }

        byte[] byts = result.ToArray();
        result.Dispose();
        return Encoding.Unicode.GetString(byts);
    }

    public string Encrypto(string encrypt)
    {
        encrypt = Convert.ToBase64String(Encoding.UTF8.GetBytes(encrypt));

        encrypt = encrypt.Insert(0, prefixChars[RandomNumberGenerator.GetInt32(prefixChars.Length)].ToString());
        // The string is cut into three parts of 30 percent each plus the rest. For a 20-character
        // string, leng is 6, so the parts cover 0-5, 6-11 and 12-17, with 18-19 left over. They
        // are joined as rest, second, third, first, giving lengths 2, 6, 6 and 6.
        int leng = (int)(encrypt.Length * 0.3f);
        int leng2 = leng * 2;
        int leng3 = leng * 3;
        
        string str1 = encrypt.Substring(0, leng);
        string str2 = encrypt.Substring(leng, leng);
        string str3 = encrypt.Substring(leng2, leng);
        string str4 = encrypt.Substring(leng3, encrypt.Length - leng3);
        return Encrypt(str4 + str2 + str3 + str1);
    }

    public string Decrypto(string cipherText)
    {
        // Decrypt returns an empty string on failure. All the parts are then empty, and the
        // Substring(1) call below throws ArgumentOutOfRangeException.
        string decrypting = Decrypt(cipherText);
        
        int len = decrypting.Length;
        int leng = (int)(len * 0.3f);
        // The total length is unchanged by the shuffle, so the same 30 percent sum gives the
        // length of the part Encrypto moved to the front. For 20 characters that is 20 - 18 = 2.
        int tailLength = len - leng * 3;
  
        string str1 = decrypting.Substring(0, tailLength);
        string str2 = decrypting.Substring(tailLength, decrypting.Length - tailLength);
        string str3 = str2.Substring(0, leng);
        string str4 = str2.Substring(leng, leng);
        string str5 = str2.Substring(leng * 2, leng);
  
        // Puts the parts back in the order first, second, third, rest. In the 20-character
        // example, str5 holds characters 0-5, str3 holds 6-11, str4 holds 12-17 and str1 holds
        // 18-19.
        decrypting = str5 + str3 + str4 + str1;
        // Removes the random prefix character.
        decrypting = decrypting.Substring(1);
  
        return Encoding.UTF8.GetString(Convert.FromBase64String(decrypting));
    }
    
    public string Encrypt(string plainText)
    {
        // Encrypt reads the IV as UTF-8 and Decrypt reads it as ASCII; they give the same bytes
        // only while strIV is plain ASCII.
        var iv = Encoding.UTF8.GetBytes(strIV);
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        // PasswordDeriveBytes with a null salt gives the same bytes for the same password every
        // call, which is how Decrypt rebuilds the key. keysize / 8 asks for 32 bytes.
        var passwordBytes = new PasswordDeriveBytes(strPassword, null);
        var keyBytes = passwordBytes.GetBytes(keysize / 8);
        // RijndaelManaged uses a 128-bit block and PKCS7 padding by default; Decrypt must use the
        // same mode and padding.
        var managed = new RijndaelManaged();
        managed.Mode = CipherMode.CBC;
        var encryptor = managed.CreateEncryptor(keyBytes, iv);
        var memoryStream = new MemoryStream();
        var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
        // FlushFinalBlock writes the padded last block, so it must run before ToArray.
        cryptoStream.FlushFinalBlock();
        var cipherTextBytes = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        return Convert.ToBase64String(cipherTextBytes);
    }

    public string Decrypt(string cipherText)
    {
        try
        {
            var iv = Encoding.ASCII.GetBytes(strIV);
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            var passwordBytes = new PasswordDeriveBytes(strPassword, null);
            var keyBytes = passwordBytes.GetBytes(keysize / 8);
            var managed = new RijndaelManaged();
            managed.Mode = CipherMode.CBC;
            var decryptor = managed.CreateDecryptor(keyBytes, iv);
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Padding only adds bytes, so the ciphertext length is enough room for the plaintext;
            // count is the real plaintext length.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            // With throwOnEndOfStream false, this reads until the buffer is full or the stream
            // ends, and returns how many bytes it read.
            var count = cryptoStream.ReadAtLeast(plainTextBytes, plainTextBytes.Length, false);
            memoryStream.Close();
            cryptoStream.Close();
            return Encoding.UTF8.GetString(plainTextBytes, 0, count);
        }
        catch(Exception)
        {
            // Any failure, such as bad Base64 or wrong padding, comes back as an empty string
            // rather than an exception.
            return string.Empty;
        }
    }

    /// <summary>
    /// Replaces markup and bracket characters with entity-like tokens, so "a&lt;b" becomes
    /// "a&amp;lt;b". An escaped quote is first turned into a bare quote so that it becomes
    /// &amp;quot;. The backslash is replaced after that, so no later step can produce a new
    /// backslash.
    /// </summary>
    public static string RegularExpressionEncryption(string text)
    {
        return text.Replace("\\\"", "\"")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&#39;")
            .Replace("´", "&acute;")
            .Replace("[", "&#91;")
            .Replace("\\", "&#backslash;")
            .Replace("]", "&#93;")
            .Replace("{", "&#123;")
            .Replace("}", "&#125;")
            .Replace("\n", "&#linebreak;");
    }
    /// <summary>
    /// Reverses each token. A backslash-quote that the escaping step merged into a bare quote comes
    /// back as a bare quote.
    /// </summary>
    public static string RegularExpressionDecryption(string text)
    {
        return text.Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&quot;", "\"")
            .Replace("&#39;", "'")
            .Replace("&acute;", "´")
            .Replace("&#91;", "[")
            .Replace("&#backslash;", "\\")
            .Replace("&#93;", "]")
            .Replace("&#123;", "{")
            .Replace("&#125;", "}")
            .Replace("&#linebreak;", "\n");
    }

    /// <summary>
    /// AES-128 CBC with PKCS7 padding, using the UTF-8 bytes of strIV as both key and IV; it must
    /// match EncryptSchema exactly. TransformFinalBlock throws CryptographicException on a wrong
    /// key or damaged input, unlike Decrypt, which returns an empty string.
    /// </summary>
    public string DecryptSchema(string textToDecrypt)
    {
        RijndaelManaged rijndaelCipher = new RijndaelManaged();
    
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;
    
        rijndaelCipher.KeySize = 128;
        rijndaelCipher.BlockSize = 128;
    
        byte[] encryptedData = Convert.FromBase64String(textToDecrypt);
        byte[] pwdBytes = Encoding.UTF8.GetBytes(strIV);
        byte[] keyBytes = new byte[16];
        int len = pwdBytes.Length;
        // Key material is fitted to 16 bytes: a 20-byte string keeps its first 16 bytes, and a
        // 10-byte string gets 6 zero bytes added at the end.
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        rijndaelCipher.IV = keyBytes;
        byte[] plainText = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        return Encoding.UTF8.GetString(plainText);
    }
    /// <summary>
    /// Mirrors DecryptSchema with the same 16-byte key and IV, and returns the ciphertext as
    /// Base64.
    /// </summary>
    public string EncryptSchema(string textToEncrypt)
    {
        RijndaelManaged rijndaelCipher = new RijndaelManaged();
    
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;
    
        rijndaelCipher.KeySize = 128;
        rijndaelCipher.BlockSize = 128;
        byte[] pwdBytes = Encoding.UTF8.GetBytes(strIV);
        byte[] keyBytes = new byte[16];
        int len = pwdBytes.Length;
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
    
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        rijndaelCipher.IV = keyBytes;
        ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
        byte[] plainText = Encoding.UTF8.GetBytes(textToEncrypt);
        return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
    }

    /// <summary>
    /// SHA256 해싱
    /// </summary>
    public string SHA256Hash(string data)
    {
        // ASCII encoding turns each non-ASCII character into '?' before hashing, so such inputs
        // can share a hash.
        var hashvalue = sha.ComputeHash(Encoding.ASCII.GetBytes(data));
        var stringBuilder = new StringBuilder();
        foreach (var b in hashvalue)
        {
            // The "x2" format keeps leading zeros, so each byte becomes two lowercase hex
            // characters, 64 characters in all.
            stringBuilder.AppendFormat("{0:x2}", b);
        }

        return stringBuilder.ToString();
    }
}
