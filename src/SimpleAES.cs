/*
 * Wraps AES (Rijndael) with one static key and IV shared by every instance. The string overloads
 * turn text into UTF-8 bytes and return the cipher bytes as Base64; Decrypt reverses those steps,
 * and all calls go through Transform.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

/// <summary>
/// A very simple Encrypter using AES algorithm.
/// </summary>
public class SimpleAES
{
    private static byte[] key = new byte[32]; // placeholder key
    private static byte[] vector = new byte[16]; // placeholder vector

    private ICryptoTransform encryptor, decryptor;
    private UTF8Encoding encoder;

    public SimpleAES()
    {
        RijndaelManaged rm = new RijndaelManaged();
        encryptor = rm.CreateEncryptor(key, vector);
        decryptor = rm.CreateDecryptor(key, vector);
        encoder = new UTF8Encoding();
    }

    public string Encrypt(string unencrypted)
    {
        return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
    }

    public string Decrypt(string encrypted)
    {
        return encoder.GetString(Decrypt(Convert.FromBase64String(encrypted)));
    }

    public byte[] Encrypt(byte[] buffer)
    {
        return Transform(buffer, encryptor);
    }

    public byte[] Decrypt(byte[] buffer)
    {
        return Transform(buffer, decryptor);
    }

    /// <summary>
    /// The CryptoStream is disposed before ToArray so that the final padded block gets written;
    /// reading the buffer earlier would lose it. MemoryStream.ToArray still works after the stream
    /// is closed.
    /// </summary>
    protected byte[] Transform(byte[] buffer, ICryptoTransform transform)
    {
        MemoryStream stream = new MemoryStream();
        using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
        {
            cs.Write(buffer, 0, buffer.Length);
        }

        return stream.ToArray();
    }
}
