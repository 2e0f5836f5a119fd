/*
 * Plays an Ogg Theora movie through the native decoder into three channel textures, which a
 * material combines into the picture. rePlay closes any open stream, opens the file, sizes the
 * textures to the stream's plane sizes and decodes the first frame. Update then advances a
 * real-time playback clock and decodes each frame whose start time has passed, uploading only the
 * last frame due. The stream handle, the texture array and the plane sizes are shared state, and
 * the textures are reused across replays while the sizes stay the same. When the decoder's next
 * frame time stops advancing, playback is marked finished and onFinished fires.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

/**
 *	MobileMovieTexture
 *	
 *	recreation of iOS MovieTexture class with support for iOS and Android
 */
public partial class MobileMovieTexture : MonoBehaviour {

        private const string plugin = "theorawrapper";
        /// <summary>
        /// One luma plane and two chroma planes.
        /// </summary>
        private const int TEXTURECOUNTS = 3;

        [DllImport(plugin, EntryPoint = "OpenStream")]
        static extern IntPtr OpenStream(string filePath, int thePos, int expectedLength, bool looping, bool decideLater);

        [DllImport(plugin, EntryPoint = "GetPicWidth")]
        static extern int GetPicWidth(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetPicHeight")]
        static extern int GetPicHeight(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetPicX")]
        static extern int GetPicX(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetPicY")]
        static extern int GetPicY(IntPtr str);

        [DllImport(plugin, EntryPoint = "DecodeFrame")]
        static extern bool DecodeFrame(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetYStride")]
        static extern int GetYStride(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetYHeight")]
        static extern int GetYHeight(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetUVStride")]
        static extern int GetUVStride(IntPtr str);

        [DllImport(plugin, EntryPoint = "GetUVHeight")]
        static extern int GetUVHeight(IntPtr str);

        [DllImport(plugin, EntryPoint = "DecodeAndUpload")]
        static extern bool DecodeAndUploadTextures (IntPtr theOggStream, int quality, int width, int height);

        [DllImport(plugin, EntryPoint = "GetPlane")]
        static extern void GetImagePartAddress(IntPtr theOggStream, int whichPlane, IntPtr thePointer);

        [DllImport(plugin, EntryPoint = "GetNextFrameTime")]
        static extern double GetNextFrameTime(IntPtr theOggStream);

        [DllImport(plugin, EntryPoint = "CloseStream")]
        static extern void CloseStream(IntPtr theOggStream);

        [DllImport(plugin, EntryPoint = "GetAspectRatio")]
        static extern float GetAspectRatio(IntPtr theOggStream);

	public delegate void OnFinished(MobileMovieTexture sender);
	/// <summary>
	/// Raised from Update at most once per playthrough, because finished then stops further
	/// decoding.
	/// </summary>
	public event OnFinished onFinished; //notification event
        [SerializeField]
        private string _movieName;
        public  string movieName { get { return _movieName; } set { _movieName = value; } }

	[SerializeField]
	private bool _autoplay = true;
	/// <summary>
	/// This is read only in Start, so setting it after Start has no effect.
	/// </summary>
	public bool autoplay {
		set { _autoplay = value; }
	}
	
	[SerializeField]
	private Material _material;
	/// <summary>
	/// When no material is assigned, it is loaded from Resources on first access.
	/// </summary>
	public Material material { get { if (_material == null) _material = Resources.Load("Materials/MobileMovie") as Material; return _material; } }
	
	[SerializeField]
	private bool loop;
	
	private int _basewidth; //Frame width
	public int baseWidth { get { return _basewidth; } }
	
	private int _baseheight; // Frame height
	public int baseHeight { get { return _baseheight; } }
	
	private int _x, _y; //Picture offset
	/// <summary>
	/// These start at zero, so the first open that reports nonzero plane sizes creates the
	/// textures.
	/// </summary>
	private int _yWidth, _yHeight, _uvWidth, _uvHeight; //YUV textures
	
	IntPtr theOggStream = IntPtr.Zero;

  private ChannelTexture[] textures;
  /// <summary>
  /// These are seconds of movie time, advanced only while playing.
  /// </summary>
  private double playbackTime = 0;
  private double nextFrameTime;
  /// <summary>
  /// MaxValue makes every frame due in the first Update get uploaded, until a real frame interval
  /// is measured.
  /// </summary>
  private double diffTime = double.MaxValue;
  /// <summary>
  /// Starts true, so isPlaying is false until rePlay succeeds.
  /// </summary>
  private bool finished = true;
private bool _enabled = true;  
  /// <summary>
  /// The real time of the last clock update; pause and rePlay reset it so that paused time is not
  /// added to playbackTime.
  /// </summary>
  private float startTime;

  public float aspectRatio {
    get {
      if (theOggStream != IntPtr.Zero) {
        return GetAspectRatio(theOggStream);
      } else {
        return 1;
      }
    }
  }

  public bool isPlaying { get { return theOggStream != IntPtr.Zero && (!finished) && _enabled; } }
  /// <summary>
  /// Pausing clears _enabled and restarts the frame clock. The stream stays open and resumes from its current frame.
  /// </summary>
  public bool pause { get { return !_enabled; } set { _enabled = !value; startTime = Time.realtimeSinceStartup; } }

/////////////////////////////////////////////////////////////////////////
	void	OnDestroy() {
            // Frees the native stream and unpins and destroys the channel textures.
            release_textures();
	}

	void	Start() { 
            if (_autoplay) {
                this.rePlay();
            }
        }

	void	OpenMovie() {
            // Android and iOS decide on the audio right away, all other platforms decide later
            bool usingStreaming = ((Application.platform == RuntimePlatform.Android) || (Application.platform == RuntimePlatform.IPhonePlayer));
            bool decideLater = !usingStreaming;

            string path;
            long thePos, expectedLength;
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    // On Android the stream opens the application data path, and the movie's
                    // position and length inside it come from AssetStream.getTexturePath.
                    path = Application.dataPath;
                    if (!AssetStream.getTexturePath(Application.dataPath, movieName, out thePos, out expectedLength))
                        throw new System.Exception("problem opening movie");
                    break;
                default:
                    path = Application.streamingAssetsPath + "/" + movieName;
                    thePos = 0;
                    expectedLength = 0;
                    break;
            }

            // Open a file stream in OGG format
            theOggStream = OpenStream(path, (int)thePos, (int)expectedLength, loop, decideLater);
            
            if (theOggStream != IntPtr.Zero)
            {
                // Query the media format data
                _basewidth = GetPicWidth(theOggStream);
                _baseheight = GetPicHeight(theOggStream);

                _x = GetPicX(theOggStream);
                _y = GetPicY(theOggStream);

                // The stride is used as the texture width, so the texture can be wider than the
                // picture; create_channels crops it with scale and offset.
                int yWidth = GetYStride(theOggStream);
                int yHeight = GetYHeight(theOggStream);

                int uvWidth = GetUVStride(theOggStream);
                int uvHeight = GetUVHeight(theOggStream);

                // If these values change, free up the buffers we used last time and allocate new ones
                if (yWidth != _yWidth || yHeight != _yHeight || uvWidth != _uvWidth || uvHeight != _uvHeight)
                {
                    _yWidth = yWidth;
                    _yHeight = yHeight;
                    _uvWidth = uvWidth;
                    _uvHeight = uvHeight;

                    // The old textures are disposed first so that their pinned buffers are
                    // released before new ones are allocated.
                    close_channels();

                    create_channels();
                }

                // Get the next frame
                DecodeNextFrame(true);

                // Compute the next frame time
                nextFrameTime = GetNextFrameTime(theOggStream);

            } else {
                // theOggStream stays zero here, so isPlaying stays false.
                throw new System.Exception("problem opening movie");
            }
	}
	
	/// <summary>
	/// Example: picture 320x240 at offset 0,0 in a 336x240 luma plane gives scale (0.952, -1) and
	/// offset (0, 1), so the texture is cropped to the picture and flipped vertically. With 168x120
	/// chroma planes, scaleC is (320/2/168, -240/2/120) = (0.952, -1).
	/// </summary>
	void	create_channels() {
		// Instantiate the YCrCb channels
		textures = new ChannelTexture[TEXTURECOUNTS];
		
		TextureFormat fmt = TextureFormat.RGBA32;
			
		textures[0] = new ChannelTexture(_yWidth, _yHeight, fmt);
		textures[1] = new ChannelTexture(_uvWidth, _uvHeight, fmt);
		textures[2] = new ChannelTexture(_uvWidth, _uvHeight, fmt);
		
		Vector2 scale = new Vector2(	(float)_basewidth / (float)_yWidth, 
										-((float)_baseheight / (float)_yHeight) );
		Vector2 offset = new Vector2(	(float)_x / (float)_yWidth,
										((float)_baseheight + _y) / (float)_yHeight );

		Vector2 scaleC = default(Vector2);
		Vector2 offsetC = default(Vector2);
		
		if (_uvWidth == _yWidth) {
			scaleC.x = scale.x;
		} else {
			// Chroma planes at half width cover half the picture width.
			scaleC.x = (float)_basewidth / 2 / (float)_uvWidth;
		}
		
		if (_uvHeight == _yHeight) {
			scaleC.y = scale.y;
			offsetC = offset;
		} else {
			scaleC.y = -((float)_baseheight / 2 / _uvHeight);
			offsetC = new Vector2(			((float)_x / 2) / (float)_uvWidth,
											(((float)_baseheight + _y) / 2) / (float)_uvHeight );
		}

		// pass in the textures
		material.SetTexture( "_YTex", textures[0].tex );
		material.SetTexture( "_CrTex", textures[1].tex );
		material.SetTexture( "_CbTex", textures[2].tex );
		
		material.SetTextureScale( "_YTex", scale );
		material.SetTextureOffset( "_YTex", offset );
		
		material.SetTextureScale( "_CbTex", scaleC );
		material.SetTextureOffset( "_CbTex", offsetC );
	}

	/// <summary>
	/// Safe to call repeatedly because the handle is cleared after closing.
	/// </summary>
	void 	close_movie() {
		if (theOggStream != IntPtr.Zero) {
			CloseStream (theOggStream);
			theOggStream = IntPtr.Zero;
		}
	}

	void close_channels() {
		if (textures != null) {
			for (int i = 0; i < TEXTURECOUNTS; ++i) {
				if (textures[i]!=null) {
					textures[i].Dispose();
				}
                        }
                }
		// The array is cleared even when it was already null or held null entries.
		textures = null;
	}

	void release_textures() {
		close_movie();
        close_channels();
    }

    public void rePlay() {
        // The old stream is closed before the clock is reset and the file is reopened. If
        // OpenMovie throws, the handle stays zero and the flags below are never set.
        close_movie();
        playbackTime = 0;
        nextFrameTime = 0;
        OpenMovie();
        _enabled = true;
        finished = false;
        startTime = Time.realtimeSinceStartup;
    }

    public void Stop() {
        // Only the stream is closed, so the textures keep showing the last frame, and isPlaying
        // becomes false because the handle is zero.
        close_movie();
    }

    public void Play() {
        this.rePlay();
    }
    
    /**
     * Videos often get to run around 15 fps - so there's a bunch of missed frames - better to 'drop' a couple than miss too many
     */
    void	Update() {
	  if (theOggStream != IntPtr.Zero && (!finished) && _enabled) {
	    float delta = Time.realtimeSinceStartup - startTime;
	    startTime = Time.realtimeSinceStartup;
	    playbackTime += delta;

	    while (playbackTime > nextFrameTime) {
	      bool doUpdateTexture = false;
	      if (nextFrameTime + diffTime >= playbackTime) {
	        doUpdateTexture = true;
	      }
	      DecodeNextFrame(doUpdateTexture);
	      
	      double nft = GetNextFrameTime(theOggStream);
	      // When the decoder's next frame time has not advanced, no later frame exists and
	      // playback ends.
	      if (nft == nextFrameTime) {
	        finished = true;
	        if (onFinished != null) {
	          onFinished(this);
	        }
	        break;
	      }

	      diffTime = nft - nextFrameTime;
	      nextFrameTime = nft;
	    }
	  }
    }
    
    /// <summary>
    /// Decode and upload a single video frame
    /// </summary>
    void DecodeNextFrame(bool doUpload) {
	  bool success = DecodeFrame(theOggStream);

	  // Upload the bits! (or don't)
	  if (success) {
        if (doUpload) {
	      GetImagePartAddress(theOggStream, 0, textures[0].bufferHandle.AddrOfPinnedObject());
	      GetImagePartAddress(theOggStream, 1, textures[1].bufferHandle.AddrOfPinnedObject());
	      GetImagePartAddress(theOggStream, 2, textures[2].bufferHandle.AddrOfPinnedObject());

	      textures[0].tex.SetPixels32(textures[0].buffer, 0);
	      textures[1].tex.SetPixels32(textures[1].buffer, 0);
	      textures[2].tex.SetPixels32(textures[2].buffer, 0);

	      textures[0].tex.Apply(false);
	      textures[1].tex.Apply(false);
	      textures[2].tex.Apply(false);
        }
	  }
	}
}
