/*
 * Frames text for a byte stream and reverses it: makeReadableMessage compresses through
 * JDCZlibWrapper.Instance and prepends a four-character header, converted with radix 36, that
 * packs the body length into bits 0-16 and compressionStrategy above them. messageParse decodes
 * that header, waits for a whole frame and decompresses the body, and both paths need
 * JDCZlibWrapper.Init to have set Instance first.
 */
using System;
using System.Text;
using UnityEngine;
using Microsoft.Win32;

public class JDCStreamReader
{

	public const int CONTENT_LENGTH_BYTES = 4;
	
	/// <summary>
	/// With 2, a 100-byte body gives the header value 100 | (2 &lt;&lt; 17) = 262244.
	/// </summary>
	int compressionStrategy = 2;
	
	public void init()
	{
		
		
		
	}

	public byte[] makeReadableMessage(string messageString)
	{
		byte[] body = JDCZlibWrapper.Instance.DoCompress(messageString);
		// 131071 is 2^17-1, the largest body length the low 17 header bits can hold. A longer body
		// gets no frame (null), since its length would run into the strategy bits.
		if(body.Length > 131071)
		{
			Debug.Log("Message is too big to send: " + messageString);
			return null;
		}
		int contentLength = body.Length;
		contentLength = contentLength | (compressionStrategy << 17);
		string header = string.Empty;
		BasicFunc.numConvertToString(contentLength, ref header, 36);
		// Left-pads with '0' to four characters; a header longer than four would give Substring a
		// negative length, which throws.
		header = ("0000").Substring(0, CONTENT_LENGTH_BYTES - header.Length) + header;
		
		
		var sendByte = new byte[CONTENT_LENGTH_BYTES + body.Length];
		
		var headerBytes = Encoding.UTF8.GetBytes(header);
		
		Array.Copy(headerBytes, 0, sendByte, 0, headerBytes.Length);
		Array.Copy(body, 0, sendByte, headerBytes.Length, body.Length);
		return sendByte;
	}
	
	public string messageParse(byte[] message,int length)
	{
		int totalMessageLength;
		bool readSuccess;
		return messageParse(message, 0, length, out totalMessageLength, out readSuccess);
	}
	
	/// <summary>
	/// messageLength marks the end of valid data in message: with 10 bytes, startIndex 4 and a
	/// header announcing 5, totalLen 9 exceeds the 6 left, so it returns empty with readSuccess
	/// false but totalLen 9.
	/// </summary>
	public string messageParse(byte[] message, int startIndex, int messageLength, out int totalLen, out bool readSuccess)
	{
		totalLen = 0;
		readSuccess = false;
		int leftLength = messageLength - startIndex;
		if (leftLength < CONTENT_LENGTH_BYTES)
		{
			return string.Empty;
		}
		
		var contentLengthBytes = new byte[CONTENT_LENGTH_BYTES];
				
		Array.Copy(message, startIndex, contentLengthBytes, 0, CONTENT_LENGTH_BYTES);
		
		string contentLengthStr = Encoding.Default.GetString(contentLengthBytes);
		int contentLength = BasicFunc.stringConvertToNumber(contentLengthStr, 36);
		// 917504 is 7 << 17, so three bits, values 0-7, are read back as the strategy.
		int compressionStrategy = (contentLength & 917504) >> 17;
		int allContentLength = contentLength & 131071;
		totalLen = allContentLength + CONTENT_LENGTH_BYTES;
		
		if (totalLen > leftLength)//message not enough
		{
			return string.Empty;
		}
		
		var contentBytes = new byte[allContentLength];
		
		Array.Copy(message, startIndex + CONTENT_LENGTH_BYTES, contentBytes, 0, allContentLength);
		var readableString = JDCZlibWrapper.Instance.DoDeCompress(contentBytes);
		readSuccess = true;
		return readableString;
	}
}
