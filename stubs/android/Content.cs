// Stand-in for the Android platform (no Android SDK exists here): contexts, intents, resources and
// dialogs as the app's files use them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string LocationService = "location";
		public const string LayoutInflaterService = "layout_inflater";
		public const string InputMethodService = "input_method";

		public Android.Content.Res.Resources Resources => Android.App.Device.Current.Resources;

		public Java.Lang.Object GetSystemService(string name)
		{
			return Android.App.Device.Current.GetSystemService(name);
		}
	}

	public class ContextWrapper : Context
	{
	}

	public class Intent : Java.Lang.Object
	{
		internal readonly Type Component;
		readonly Dictionary<string, object> extras = new();

		public Intent()
		{
		}

		public Intent(Context context, Type type)
		{
			Component = type;
		}

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, bool value)
		{
			extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name)
		{
			return extras.TryGetValue(name, out object value) ? value as string : null;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return extras.TryGetValue(name, out object value) && value is int i ? i : defaultValue;
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; }
	}
}

namespace Android.Content.Res
{
	/// <summary>
	/// The app's resources: names and ids from its ResourceConstant, values and layouts from the
	/// files that stubs/android/Resources.targets embeds.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		readonly System.Reflection.Assembly app;
		readonly Dictionary<(string kind, int id), string> names = new();
		readonly Dictionary<(string kind, string name), int> ids = new();

		internal Resources(System.Reflection.Assembly app)
		{
			this.app = app;
			Type constants = app.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant", true);
			foreach (Type kind in constants.GetNestedTypes())
				foreach (var field in kind.GetFields())
				{
					int id = (int)field.GetRawConstantValue();
					names[(kind.Name, id)] = field.Name;
					ids[(kind.Name, field.Name)] = id;
				}
		}

		internal string NameOf(string kind, int id)
		{
			return names.TryGetValue((kind, id), out string name) ? name : null;
		}

		internal int IdOf(string kind, string name)
		{
			return ids.TryGetValue((kind, name), out int id) ? id : 0;
		}

		internal XDocument Load(string folder, string kind, int id)
		{
			string name = NameOf(kind, id) ?? throw new Resources.NotFoundException(kind + " " + id);
			using Stream stream = app.GetManifestResourceStream("android/" + folder + "/" + name + ".xml")
				?? throw new Resources.NotFoundException(folder + "/" + name);
			return XDocument.Load(stream);
		}

		IEnumerable<XElement> Values(string element)
		{
			return app.GetManifestResourceNames().Where(n => n.StartsWith("android/values/"))
				.SelectMany(n => XDocument.Load(app.GetManifestResourceStream(n)).Root.Elements(element));
		}

		public string GetString(int id)
		{
			string name = NameOf("String", id) ?? throw new NotFoundException("String " + id);
			return Values("string").First(e => (string)e.Attribute("name") == name).Value;
		}

		/// <summary>
		/// "@string/x" gives that string's value; any other text is returned as it is.
		/// </summary>
		internal string Text(string value)
		{
			return value != null && value.StartsWith("@string/") ? GetString(IdOf("String", value.Substring(8))) : value;
		}

		internal int GetColor(int id)
		{
			string name = NameOf("Color", id) ?? throw new NotFoundException("Color " + id);
			string hex = Values("color").First(e => (string)e.Attribute("name") == name).Value.TrimStart('#');
			// Only a six-digit value gets the opaque "ff" alpha prefix. Android also accepts
			// three- and four-digit colors, which this stub reads as a plain number without
			// expanding them.
			return unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "ff" + hex : hex, 16));
		}

		/// <summary>
		/// This stub always throws NotFoundException, unlike Android, which opens the stream of an
		/// existing raw resource.
		/// </summary>
		public Stream OpenRawResource(int id)
		{
			throw new NotFoundException("raw " + id);
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}
