/*
 * Maps a command byte back to the name of a public static field starting with "CMD" on the given
 * type, for log output, and swaps the prefix to REQ_ or RESP_ depending on the header.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FuelConfigurator
{
	internal static class ConstantDebugger
	{
		internal static string FindConstantName(Type T, int header, int searchValue)
		{
			FieldInfo[] consts = T.GetFields(
				BindingFlags.Static |
				BindingFlags.Public);

			foreach (var field in consts
				.Where(field => field.Name.StartsWith("CMD")))
			{
				int value = (int)field.GetValue(null);
				// The first match wins. A header that is neither value, or a code with no public
				// CMD field, yields an empty string.
				if (value == searchValue)
				{
					if (header == F15CommunicationHandler.REQUEST_HEADER)
					{
						return field.Name.Replace("CMD_", "REQ_");
					}
					else if (header == F15CommunicationHandler.RESPONCE_HEADER)
					{
						return field.Name.Replace("CMD_", "RESP_");
					}
				}
			}
			return string.Empty;
		}
	}
}
