/*
 * Downloads one URL for script code and reports back through Jurassic function callbacks.
 * CreateDownloaderObj makes a GameObject carrying this component. The caller sets url, downType
 * and the callbacks, then calls StartDownload. Update reports progress each frame until the
 * request is done, converts the result by downType, calls success or error and then complete, and
 * destroys its own GameObject.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Jurassic;
using Jurassic.Library;

using ICSharpCode.SharpZipLib.Zip;

public class JSDownloader : MonoBehaviour{

	ScriptEngine engine;
	public WWW www;
	public string url;

	public FunctionInstance success;
	public FunctionInstance complete;
	public FunctionInstance error;
	public FunctionInstance progress;

	void Awake()
	{
		engine = JSManager.Instance.engine;
	}

	public void StartDownload(){
		// An empty url is only logged; the request is still created with it.
		if ( string.IsNullOrEmpty(url) ) {
			Debug.LogError("JSDownloader url is null");
		}
		www = new WWW ( url );
	}


	public string downType;
	/// <summary>
	/// downType selects the conversion: texture, textures (a zip of images), audio or text. Any
	/// other value, including null, reads the result as an asset bundle.
	/// </summary>
	void Update(){
		if (www != null && www.isDone) {
			if ( string.IsNullOrEmpty(www.error) ) {
				if( downType == "texture" ){
					InitTexture( www.texture );
				}else if( downType == "textures" ){
					InitTextures( www.bytes );
				}else if ( downType == "audio" ) {
					InitAudio( www.audioClip );
				}else if ( downType == "text" ) {
					InitText( www.text );
				}
				else {
					Init( www.assetBundle );
				}
			}else{
				if ( error != null ) {
					JSUtil.CallFunction( error, www.error );
				}
			}
			
			if ( complete != null ) {
				JSUtil.CallFunction( complete, null );
			}
			Destroy( this.gameObject );
		}else{
			if ( progress != null ) {
				JSUtil.CallFunction( progress, www.progress );
			}
		}
	}

	/// <summary>
	/// Passes only the first GameObject in the bundle to success, or null if the bundle has none.
	/// Unload(false) frees the bundle but keeps the loaded assets.
	/// </summary>
	void Init( AssetBundle assetBundle ){
		GameObject obj = null;
		UnityEngine.Object[] objs = assetBundle.LoadAllAssets();
		for (int i=0; i<objs.Length; i++) {
			object value = objs.GetValue( i );
			if( value is GameObject ){
				obj = value as GameObject;
				break;
			}
		}
		if ( success != null ) {
			JSUtil.CallFunction( success, obj );
		}

		assetBundle.Unload( false );
	}

	void InitTexture( Texture2D texture ) {
		Texture2D tx = new Texture2D( texture.width, texture.height, TextureFormat.RGBA32, true );
		Destroy( texture );
		www.LoadImageIntoTexture( tx );
		if ( success != null ) {
			JSUtil.CallFunction( success, new ClrInstanceWrapper( JSManager.Instance.engine, tx) );
		}
	}

	void InitTextures( byte[] data ) {
		ObjectInstance objTemp = UnzipTexturePackege( data );
		if ( success != null ) {
			JSUtil.CallFunction( success, objTemp );
		}

		www = null;
	}

	void InitAudio( AudioClip data ){
		AudioClip clip = www.GetAudioClip( true, true );
		if ( success != null ) {
			JSUtil.CallFunction( success, clip );
		}
	}

	void InitText( string data ){
		if ( success != null ) {
			JSUtil.CallFunction( success, data );
		}
	}

	/// <summary>
	/// 解压ZIP包中的图片资源
	/// </summary>
	/// <param name="data">ZIP包 buffer</param>
	public ObjectInstance UnzipTexturePackege( byte[] data ) {
		// Decodes each zip entry as an image and sets it as a property named by the entry's path.
		// Null data returns an empty object. Entry names are read as UTF-8.
		ObjectInstance objTemp = JSManager.Instance.engine.Object.Construct();
		Dictionary<string, Texture2D>texl = new Dictionary<string, Texture2D>();
		if ( data == null )  //数据为空则返回
			return objTemp;
		ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;
		MemoryStream stream = new MemoryStream( data );
		ZipInputStream inputStream = new ZipInputStream( stream );   //初始化输入流为ZIP压缩流
		ZipEntry ze = inputStream.GetNextEntry();  //获得一下压缩流入口
		while ( ze != null ) {
			byte[] buffer = new byte[ ze.Size ]; //解压
			int read = 0;
			// Read may return fewer bytes than asked for, so the loop continues until the buffer
			// sized from ze.Size is full or the stream ends.
			while ( read < buffer.Length ) {
				int count = inputStream.Read( buffer, read, buffer.Length - read );
				if ( count <= 0 ) break;
				read += count;
			}
			Texture2D tex = new Texture2D(0,0);
			tex.LoadImage(buffer);

			// A repeated entry name makes Dictionary.Add throw, which stops the unzip.
			texl.Add( ze.Name, tex );
			objTemp.SetPropertyValue (ze.Name, tex, false);

			ze = inputStream.GetNextEntry();  //解压循环
		}

		return objTemp;
	}


	public static JSDownloader CreateDownloaderObj( string nm )
	{
		GameObject obj = new GameObject( nm );
		return obj.AddComponent<JSDownloader>();
	}
	
	

}
