// Stand-in for the BestHTTP library's HTTPResponse: the status and body of a finished request.
using System.Text;
using UnityEngine;

namespace BestHTTP
{
	public class HTTPResponse
	{
		private string dataAsText;

		public int StatusCode { get; private set; }

		public byte[] Data { get; private set; }

		internal HTTPResponse(int statusCode, byte[] data)
		{
			StatusCode = statusCode;
			Data = data ?? new byte[0];
		}

		/// <summary>
		/// The body read as UTF-8 text.
		/// </summary>
		public string DataAsText
		{
			get {
				if (dataAsText == null) {
					dataAsText = Encoding.UTF8.GetString(Data);
				}
				return dataAsText;
			}
		}

		/// <summary>
		/// A texture the size of the PNG image in the body (1x1 for other bodies); nothing is
		/// drawn by the engine stand-in, so the pixels are not decoded.
		/// </summary>
		public Texture2D DataAsTexture2D
		{
			get {
				int width = 1, height = 1;
				// A PNG file starts with an 8-byte signature and the IHDR chunk, whose width and
				// height are big-endian at bytes 16 and 20.
				if (Data.Length >= 24 && Data[1] == 'P' && Data[2] == 'N' && Data[3] == 'G') {
					width = ReadBigEndian(16);
					height = ReadBigEndian(20);
				}
				return new Texture2D(width, height);
			}
		}

		private int ReadBigEndian(int offset)
		{
			return (Data[offset] << 24) | (Data[offset + 1] << 16) | (Data[offset + 2] << 8) | Data[offset + 3];
		}
	}
}
