using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace HostProtection
{
	internal class HostCheck
	{
		[global::System.Reflection.Obfuscation(Exclude = true)]
		public static void Vee(bool throwOnError)
		{
			string fileName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
			if (!fileName.ToLower().Equals("ninjatrader.exe"))
			{
				Fail(throwOnError);
			}
			Type typeFromHandle = typeof(AssemblyProductAttribute);
			object[] customAttributes = GetEntryAttributes(typeFromHandle, throwOnError);
			if (!((AssemblyProductAttribute)customAttributes[0]).Product.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
			typeFromHandle = typeof(AssemblyCompanyAttribute);
			customAttributes = GetEntryAttributes(typeFromHandle, throwOnError);
			if (!((AssemblyCompanyAttribute)customAttributes[0]).Company.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
			typeFromHandle = typeof(AssemblyCopyrightAttribute);
			customAttributes = GetEntryAttributes(typeFromHandle, throwOnError);
			if (!((AssemblyCopyrightAttribute)customAttributes[0]).Copyright.ToLower().Contains("ninjatrader"))
			{
				Fail(throwOnError);
			}
		}

		/// <summary>
		/// Reads the entry assembly's attributes of the given type, including inherited ones. A
		/// null or empty result fails, so callers can cast element 0 of what is returned.
		/// </summary>
		private static object[] GetEntryAttributes(Type attributeType, bool throwOnError)
		{
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			object[] customAttributes = entryAssembly.GetCustomAttributes(attributeType, true);
			if (customAttributes == null || customAttributes.Length == 0)
			{
				Fail(throwOnError);
			}
			return customAttributes;
		}

		/// <summary>
		/// The message names the executing assembly. Both branches throw, so no check continues
		/// past a failure.
		/// </summary>
		private static void Fail(bool throwOnError)
		{
			string name = Assembly.GetExecutingAssembly().GetName().Name;
			string text = string.Format("Assembly '{0}' was protected using CliSecure for NinjaTrader, it can only be executed by a NinjaTrader executable.", name);
			if (throwOnError)
			{
				throw new Exception(text);
			}
			MessageBox.Show(text);
			throw new Exception(text);
		}
	}
}
