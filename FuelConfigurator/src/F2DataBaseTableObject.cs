/*
 * Row object holding a serial number, shown under a display-name label, and a last-record string.
 */
using System.ComponentModel;

namespace FuelConfigurator
{
	public class F2DataBaseTableObject
	{
		[DisplayName("Серійний номер")]
		public string Serial { get; set; }
		public string LastRecord;
	}
}
