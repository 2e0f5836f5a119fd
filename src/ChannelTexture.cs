/*
 * Wraps a Texture2D together with a Color32 array holding one element per texture pixel. The array
 * is pinned, so native code can write into it by address before the caller copies it into the
 * texture. Dispose must be called to unpin the array and destroy the texture.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

/**
 *	ChannelTexture
 *
 *	Wrapper for Texture2D class
 */
public class ChannelTexture
{
	public Texture2D tex;
	public Color32[] buffer;
	public GCHandle bufferHandle;
	
	public ChannelTexture(int width, int height, TextureFormat format) {
		tex = new Texture2D(width, height, format, false );
		
		tex.wrapMode = TextureWrapMode.Clamp;
		
		buffer = tex.GetPixels32(0);
		
		// The pin keeps the array at a fixed address for as long as native code may write to it.
		bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned );	
		SetResize();
	}
	
	private const string plugin = "theorawrapper";
	[DllImport( plugin, EntryPoint = "ReAllocTexture" )]
	static extern void ReAllocTexture( int bufferSize, int width, int height );	
	
	public void SetResize() {
	}
	
	public void Dispose() {
		buffer = null;
		bufferHandle.Free();
		UnityEngine.Object.Destroy(tex);
	}
}
