// Stand-in for the NinjaTrader 7 host: sound output (NinjaTrader.Gui.Tools). There is no sound
// device here, so a played sound is recorded and reported on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace NinjaTrader.Gui.Tools
{
	public static class Sounds
	{
		static string folder;
		static readonly List<string> played = new List<string>();

		// The host's sounds folder; by default "sounds" beside the entry assembly, where the build
		// copies stubs/sounds/.
		public static string Folder
		{
			get
			{
				if (folder == null)
				{
					Assembly entry = Assembly.GetEntryAssembly();
					string baseDir = entry != null && !string.IsNullOrEmpty(entry.Location)
						? Path.GetDirectoryName(entry.Location)
						: AppDomain.CurrentDomain.BaseDirectory;
					folder = Path.Combine(baseDir, "sounds");
				}
				return folder;
			}
			set { folder = value; }
		}

		public static List<string> Played { get { return played; } }

		public static void Play(string path)
		{
			played.Add(path);
			Console.WriteLine("Sound: " + Path.GetFileName(path));
		}
	}
}
