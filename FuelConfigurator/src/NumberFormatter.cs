/*
 * Formats numbers for WinForms controls with a space as the thousands separator and a fixed number
 * of decimals. It also converts between flow-map calibration values and the text shown in one
 * table row. Input text first goes through NormalizeNumberText so that either '.' or ',' as the
 * decimal mark parses under the current culture. The textbox formatters then rewrite valid entries
 * in grouped form and tint invalid ones pink. readCalibrationDataFrom and writeCalibrationDataTo
 * reverse each other, up to rounding, for one row of three flowmap entries.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using Fenvato.MathUtils;

namespace FuelConfigurator
{
	public static class NumberFormatter
	{
		internal static readonly NumberFormatInfo nfi_int;
		internal static readonly NumberFormatInfo nfi_float1;
		internal static readonly NumberFormatInfo nfi_float2;
		internal static readonly NumberFormatInfo nfi_float3;


		static NumberFormatter()
		{
			// Cloned from the invariant culture, so '.' is the decimal mark regardless of system
			// settings. For example, 1234567.89 with nfi_float2 and format "n" prints "1 234
			// 567.89".
			nfi_float1 = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			nfi_float1.NumberDecimalDigits = 1;
			nfi_float1.NumberGroupSeparator = " ";

			nfi_float2 = (NumberFormatInfo)nfi_float1.Clone();
			nfi_float2.NumberDecimalDigits = 2;

			nfi_int = (NumberFormatInfo)nfi_float1.Clone();
			nfi_int.NumberDecimalDigits = 0;

			nfi_float3 = (NumberFormatInfo)nfi_float1.Clone();
			nfi_float3.NumberDecimalDigits = 3;
		}


		public static void SetFormat(Control control, int value)
		{
			control.Text = value.ToString("n", nfi_int);
		}


		public static void SetFormat(Control control, uint value)
		{
			control.Text = value.ToString("n", nfi_int);
		}


		public static void SetFormat(Control control, float value)
		{
			// A NumberFormatInfo stored in the control's Tag overrides the one-decimal default. A
			// non-null Tag of any other type makes the cast throw.
			control.Text = value.ToString("n", (NumberFormatInfo)control.Tag ?? nfi_float1);
		}


		#region Read and write calibration data tables

		/// <summary>
		/// Get data from 'F2CalibrationEditForm' textboxes, takes data from 1 row
		/// </summary>
		/// <param name="index">row * 3</param>
		public static void readCalibrationDataFrom(TextBox left, TextBox low, TextBox high, uint[] flowmap, int index, float one_unit_time, ushort sensorCount, ToolTip toolTip)
		{
			// Parsed with the current culture after normalising, so "1 234,5" becomes 1234.5 under
			// a culture whose decimal mark is '.'.
			float table_flowRate = float.Parse(NumberFormatter.NormalizeNumberText(left.Text));
			if (table_flowRate < 0.001)
			{
				throw new ArgumentOutOfRangeException(left.Text, "Too small flowrate value");
			}
			else if (table_flowRate > 999.95)
			{
				throw new ArgumentOutOfRangeException(left.Text, "Too large flowrate value");
			}
			// Cell 0 stores one_unit_time / flowrate per sensor: 36000 at a flowrate of 10 with 3
			// sensors gives 3600 / 3 = 1200.
			float delta_per_rotation_L = one_unit_time / table_flowRate;
			flowmap[index] = (uint)Math.Round(delta_per_rotation_L / sensorCount);

			float table_lowPoint = float.Parse(NumberFormatter.NormalizeNumberText(low.Text));
			// The low and high points are entered as totals and stored divided by sensorCount. The
			// tooltips show the stored per-sensor values.
			flowmap[index + 1] = (uint)Math.Round(table_lowPoint / sensorCount);

			float table_highPoint = float.Parse(NumberFormatter.NormalizeNumberText(high.Text));
			flowmap[index + 2] = (uint)Math.Round(table_highPoint / sensorCount);

			// round and format elements
			NumberFormatter.textBox_float_format(left);
			toolTip.SetToolTip(left, flowmap[index].ToString("n", nfi_int));
			NumberFormatter.textBox_int_format(low);
			toolTip.SetToolTip(low, flowmap[index + 1].ToString("n", nfi_int));
			NumberFormatter.textBox_int_format(high);
			toolTip.SetToolTip(high, flowmap[index + 2].ToString("n", nfi_int));
		}


		/// <summary>
		/// Set data to 'F2CalibrationEditForm' textboxes, sets data to 1 row
		/// </summary>
		/// <param name="index">row * 3</param>
		public static void writeCalibrationDataTo(TextBox left, TextBox low, TextBox high, uint[] flowmap, int index, float oneUnit_time, ushort sensorCount, ToolTip toolTip)
		{
			// write low point
			NumberFormatter.SetFormat(low, flowmap[index + 1] * sensorCount);
			toolTip.SetToolTip(low, flowmap[index + 1].ToString("n", nfi_int));

			// write high point
			NumberFormatter.SetFormat(high, flowmap[index + 2] * sensorCount);
			toolTip.SetToolTip(high, flowmap[index + 2].ToString("n", nfi_int));

			// write flowrate
			float table_flowRate = (float)Math.Round(oneUnit_time / (flowmap[index] * sensorCount), 2);

			// Reverses the read step: 36000 / (1200 * 3) gives 10. A stored 0 gives infinity,
			// because the division is done in float.
			NumberFormatter.SetFormat(left, table_flowRate);
			toolTip.SetToolTip(left, flowmap[index].ToString("n", nfi_int));
		}
		#endregion


		#region textbox formatters

		public static void textBox_ushort_format(TextBox textbox)
		{
			// Valid text is rewritten in grouped form. Invalid text keeps its content and only the
			// background turns pink.
			if (ushort.TryParse(NumberFormatter.NormalizeNumberText(textbox.Text), out ushort result))
			{
				textbox.BackColor = System.Drawing.SystemColors.Window;
				NumberFormatter.SetFormat(textbox, result);
			}
			else
			{
				textbox.BackColor = System.Drawing.Color.LightPink;
			}
		}


		public static void textBox_int_format(TextBox textbox)
		{
			if (int.TryParse(NumberFormatter.NormalizeNumberText(textbox.Text), out int result))
			{
				textbox.BackColor = System.Drawing.SystemColors.Window;
				NumberFormatter.SetFormat(textbox, result);
			}
			else
			{
				textbox.BackColor = System.Drawing.Color.LightPink;
			}
		}


		public static void textBox_float_format(TextBox textbox)
		{
			if (float.TryParse(NumberFormatter.NormalizeNumberText(textbox.Text), out float result))
			{
				textbox.BackColor = System.Drawing.SystemColors.Window;
				SetFormat(textbox, result);
			}
			else
			{
				textbox.BackColor = System.Drawing.Color.LightPink;
			}
		}


		/// <summary>
		/// Unlike the _format methods, these two only change the colour and leave the text as
		/// typed.
		/// </summary>
		public static void HighlightIfNotInt(TextBox textbox)
		{
			textbox.BackColor = int.TryParse(NumberFormatter.NormalizeNumberText(textbox.Text), out _)
				? System.Drawing.SystemColors.Window
				: System.Drawing.Color.LightPink;
		}


		public static void HighlightIfNotFloat(TextBox textbox)
		{
			textbox.BackColor = float.TryParse(NumberFormatter.NormalizeNumberText(textbox.Text), out _)
				? System.Drawing.SystemColors.Window
				: System.Drawing.Color.LightPink;
		}

		#endregion


		#region String methods

		public static string NormalizeNumberText(string str)
		{
			// Spaces are removed as group separators, and the decimal mark is switched to
			// whichever of '.' or ',' the current culture uses. Under a ',' culture, "1 234.5"
			// becomes "1234,5".
			return (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ".")
			? str.Replace(" ", "").Replace(",", ".")
			: str.Replace(" ", "").Replace(".", ",");
		}
		#endregion
	}
}
