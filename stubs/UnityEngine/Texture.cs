// Stand-in for the engine's Texture, Texture2D, Shader and Material (UnityEngine): nothing
// is drawn; textures keep their size and pixels, materials their shader, colour and values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;

		/// <summary>A blank 2x2 texture (what a missing image loads as).</summary>
		public Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height)
		{
			Allocate(width, height);
		}

		void Allocate(int w, int h)
		{
			if (w < 0 || h < 0)
				throw new ArgumentException("Texture size can not be negative");
			width = w;
			height = h;
			_pixels = new Color[w * h];
		}

		#region Pixels
		/// <summary>Sets a pixel; (0, 0) is the bottom left, points outside are ignored.</summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			_pixels[y * width + x] = color;
		}

		/// <summary>Sends the pixels to the graphics card (nothing to do here).</summary>
		public void Apply()
		{
		}

		/// <summary>Gives the texture a new size; its pixels become blank.</summary>
		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}
		#endregion
	}

	public class Shader : Object
	{
		/// <summary>The shader of that name (every name is found; nothing is drawn).</summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

		/// <summary>A copy of the material with its shader, colour, texture and values.</summary>
		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			name = source.name;
			foreach (KeyValuePair<string, float> kv in source._floats)
				_floats[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }

		public Color color { get; set; } = Color.white;

		public Texture mainTexture { get; set; }

		public void SetFloat(string propertyName, float value)
		{
			_floats[propertyName] = value;
		}
	}
}
