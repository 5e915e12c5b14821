/*
 * Calls the native JDCZlibForUnity library through P/Invoke: the constructor initializes it, and
 * Init publishes the first instance as Instance, which later instances don't replace. Operations
 * on one instance run under its lock, one at a time.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;
using WelsaRix;

public class JDCZlibWrapper : WelsaRix.Manager
{	
	private static JDCZlibWrapper s_instance;
	
	#region dllimport
	[DllImport("JDCZlibForUnity", EntryPoint ="JDCZlibInitialize")]
	private static extern void JDCZlibInitialize();
	
	[DllImport("JDCZlibForUnity", EntryPoint ="JDCZlibCompress")]
	private static extern bool JDCZlibCompress(string source, ref Int64 resultAddress, ref Int64 resultSize);
	
	[DllImport("JDCZlibForUnity", EntryPoint ="JDCZlibDeCompress")]
	private static extern IntPtr JDCZlibDeCompress([MarshalAs(UnmanagedType.LPArray)]Byte[] source, int length);
	
	#endregion
	
	private System.Object _lock = new System.Object();
	
	public JDCZlibWrapper()
	{
		
		JDCZlibInitialize();
	}
	
	public static JDCZlibWrapper Instance
	{
		get
		{
			return s_instance;
		}
	}
	
	public override void Init()
	{
		if( s_instance != null )
			return;
			
		s_instance = this;
	}
	
	public byte[] DoCompress(string source)
	{	
		lock(_lock)
		{
			byte[] sourceData = Encoding.Default.GetBytes(source);
			Int64 address = 0;
			Int64 size = 0;			
			// The native side reports the result's address and byte count, and those bytes are
			// copied into a managed array; false yields null.
			if(JDCZlibCompress(source, ref address, ref size))
			{
				var pt = new System.IntPtr(address);
				var result = new byte[size];
				Marshal.Copy(pt, result, 0, (int)size);
				return result;
			}
			
			return null;
		}
	}
	
	public string DoDeCompress(byte[] source)
	{
		lock(_lock)
		{
			// Reads the returned native pointer as an ANSI string up to its first zero byte.
			return Marshal.PtrToStringAnsi(JDCZlibDeCompress(source, source.Length));
		}
	}
	
	
	
	public string UnzipFile(string zipFilePath, string targetFolder)
	{
		lock(_lock)
		{
			ZipUtil.Unzip(zipFilePath, targetFolder);
			
			// Always empty, whatever Unzip did.
			return string.Empty;
		}
	}
}
