/*
 * Shows the first webcam on a RawImage and, once a second, decodes the current frame's pixels with
 * ZXing. Any decoded text is passed to qrCodeRead. Start runs ReInit before starting the decode
 * coroutine, since the loop reads the camera texture.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ZXing;

// ReSharper disable All

namespace MelraRa.UnityQrCode
{
	public class QrCodeWebCamRead : MonoBehaviour
	{
		public Texture2D    testTexture;
		public RawImage     rawImage;
		public RectTransform rectTransform;

		public Action<string> qrCodeRead;

		private WebCamTexture _camTexture;
		private Color32[]     _textureColors;
		private int _w, _h;
		private bool   _isQuit;

		private string _lastResult;

		// Use this for initialization
		internal void ReInit()
		{
			_isQuit = false;
			if (_camTexture != null)
				_camTexture.Stop();
			
			// Throws IndexOutOfRangeException when no camera is present.
			string deviceName  = WebCamTexture.devices[0].name;

			DebugEx.Log(deviceName);
			
			_camTexture = new WebCamTexture(deviceName)
				{ requestedHeight = Screen.height, requestedWidth = Screen.width };
			
			rawImage.texture          = _camTexture;
			rawImage.material.mainTexture = _camTexture;
			_camTexture.Play();

			_w = _camTexture.width;
			_h = _camTexture.height;
		}

		private void OnDisable()
		{
			if(_camTexture != null)
				_camTexture.Pause();
		}

		private void OnDestroy()
		{
			_camTexture.Stop();
		}

		private void OnApplicationQuit()
		{
			_isQuit = true;
		}

		private void Start()
		{
			ReInit();
			StartCoroutine(DecodeQR());
		}

		private IEnumerator DecodeQR()
		{
			// Rotated-image attempts and the slower try-harder mode are both turned off.
			var barcodeReader = new BarcodeReader
			{
				AutoRotate = false,
				Options    = { TryHarder = false }
			};

			while (true)
			{
				// Set by OnApplicationQuit, this is the loop's only exit.
				if (_isQuit)
					break;
					
				_textureColors = _camTexture.GetPixels32();

				if (_textureColors != null)
				{
					// Reads the size with each frame, as the camera may not report its real size
					// until frames arrive.
					_w = _camTexture.width;
					_h = _camTexture.height;
					Result result = barcodeReader.Decode(_textureColors, _w, _h);

					if (result != null)
					{
						_lastResult = result.Text;
						// The same code is reported again on every pass while it stays in view.
						qrCodeRead?.Invoke(_lastResult);
					}
				}

				yield return new WaitForSeconds(1f);
			}
		}
	}
}
