/*
 * Holds a six-row flow table as 18 ints, three per row: a cell that stores flow inversely, then
 * low- and high-sensitivity coefficient cells. The table is exchanged with a device byte buffer in
 * three 24-byte parts of two rows each, copied raw with Buffer.BlockCopy. The get and set methods
 * convert between raw cells and user-facing flows and coefficients using the parent F2Device's
 * one_unit_time and sensorCount, so that device must pass AssertDeviceValid before any conversion.
 * Validate walks the scaled values and shows message boxes, returning false on the first error or
 * declined warning.
 */
using Fenvato.MathUtils;
using Fenvato.PopUpWindows;
using System;
using System.Diagnostics;
using System.Linq;

namespace FuelConfigurator.Device
{
    /// <summary>
    /// Flowmap
    /// </summary>
    [DebuggerDisplay("{ToDebugString()}")]
    public class Flowmap
    {
        #region Constants

        /// <summary>
        /// 18 cells are 6 rows of 3. Row r (1-based) starts at index (r-1)*3, with +1 for the low
        /// coefficient and +2 for the high one.
        /// </summary>
        public const int FLOWMAP_SIZE = 18;
        public const int FLOWMAP_ROWS = 6;
        public const int FLOWMAP_PARTS_COUNT = 3;
        /// <summary>
        /// 24 bytes are six 4-byte ints, so one part holds two rows and three parts cover all 72
        /// bytes of the table.
        /// </summary>
        public const int PART_SIZE_BYTES = 24;

        #endregion

        #region Private Properties

        /// <summary>
        /// Parent device application logic layer
        /// </summary>
        private F2Device _device;

        /// <summary>
        /// Raw cells as exchanged with the byte buffer: column 0 holds the inverse-flow value
        /// divided by sensorCount, and columns 1 and 2 hold coefficients divided by sensorCount.
        /// </summary>
        private readonly int[] _flowmap;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of flowmap with given parent application layer
        /// </summary>
        /// <param name="parentDevice"></param>
        public Flowmap(F2Device parentDevice)
        {
            // Only the reference is kept. Conversions read one_unit_time and sensorCount from it
            // at call time, so the scaled values depend on the device's current state.
            _device = parentDevice;
            // Every cell is zero until ReadFromBytesArray or Reset fills it, and Validate rejects
            // a table with zero cells.
            _flowmap = new int[FLOWMAP_SIZE];
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Raw access to cells 0-17, with no scaling by sensorCount and no row check. Indexes
        /// outside that range throw IndexOutOfRangeException.
        /// </summary>
        public int this[int index]
        {
            get { return _flowmap[index]; }
            set { _flowmap[index] = value; }
        }

        /// <summary>
        /// Writes flowmap part to given bytes array at given position
        /// </summary>
        /// <param name="bytes">Target array</param>
        /// <param name="startPos">Start position</param>
        /// <param name="partNumber">Part to write</param>
        public void WriteToBytesArray(byte[] bytes, int startPos, int partNumber)
        {
            // AssertPartValid admits 0, and the explicit check below narrows the accepted parts to
            // 1-3.
            AssertPartValid(partNumber);

            // At least 24 bytes must remain from startPos to the end of the array.
            if ((bytes.Length - startPos) < PART_SIZE_BYTES)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), @"Not enough space for data");
            }

            if (partNumber <= 0 || partNumber > FLOWMAP_PARTS_COUNT)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), string.Format("{0} is not valid flowmap part number", partNumber));
            }

            // BlockCopy offsets count bytes, not ints. Part 2 starts at byte 24, which is int
            // index 6, the first cell of row 3.
            int flowmapOffset = (partNumber - 1) * PART_SIZE_BYTES;
            // The ints are copied in the machine's in-memory byte order, with no conversion.
            Buffer.BlockCopy(_flowmap, flowmapOffset, bytes, startPos, PART_SIZE_BYTES);
        }

        /// <summary>
        /// Reads flowmap part from given bytes array at given position
        /// </summary>
        /// <param name="bytes">Source array</param>
        /// <param name="startPos">Start position</param>
        /// <param name="partNumber">Part to read</param>
        public void ReadFromBytesArray(byte[] bytes, int startPos, int partNumber)
        {
            AssertPartValid(partNumber);

            if ((bytes.Length - startPos) < PART_SIZE_BYTES)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Not enough data to read");
            }

            if (partNumber <= 0 || partNumber > FLOWMAP_PARTS_COUNT)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), string.Format("{0} is not valid flowmap part number", partNumber));
            }

            int flowmapOffset = (partNumber - 1) * PART_SIZE_BYTES;
            // Only the two rows of this part are overwritten; the other parts keep their cells.
            Buffer.BlockCopy(bytes, startPos, _flowmap, flowmapOffset, PART_SIZE_BYTES);
        }

        #region Get & Set methods

        /// <summary>
        /// Gets flow (L/min) in flowmap for given row
        /// </summary>
        /// <param name="rowNumber">Row number (valid from 1 to 6)</param>
        /// <returns></returns>
        public float GetFlowInRow(int rowNumber)
        {
            AssertDeviceValid(_device);
            AssertRowValid(rowNumber);

            int index = (rowNumber - 1) * FLOWMAP_PARTS_COUNT;

            // Flow is inversely proportional to the stored cell times sensorCount. For example,
            // with one_unit_time 60000 and sensorCount 2, a cell of 7500 gives 60000 / 15000 = 4.
            // Validate treats an infinite or NaN result as an error.
            float flowL_min = _device.one_unit_time / (_flowmap[index] * _device.sensorCount);

            // Rounded to two decimals, with halves rounded away from zero.
            return MathUtils.Round(flowL_min, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Sets flow (L/min) in flowmap in given row
        /// </summary>
        /// <param name="rowNumber">Row number</param>
        /// <param name="flowrate">Flow to set</param>
        public void SetFlowInRow(int rowNumber, float flowrate)
        {
            AssertDeviceValid(_device);
            AssertRowValid(rowNumber);

            int firstIndex = (rowNumber - 1) * FLOWMAP_PARTS_COUNT;

            // The sign of flowrate is dropped, so -4 is stored the same as 4.
            double rs_i = _device.one_unit_time / MathUtils.Abs(flowrate);
            // Dividing by sensorCount before rounding mirrors the multiplication in GetFlowInRow;
            // the same example stores 60000 / 4 / 2 = 7500. Because the result is rounded to an
            // integer, a flow read back can differ slightly from the one set.
            _flowmap[firstIndex] = MathUtils.Round(rs_i / _device.sensorCount, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Gets coeff in flowmap
        /// </summary>
        /// <param name="rowNumber">Row number (valid from 1 to 6)</param>
        /// <param name="highColumn">
        /// True - for high sensitivity coeff,
        /// False - for low sensitivity
        /// </param>
        /// <returns></returns>
        public int GetCoeffInRow(int rowNumber, bool highColumn)
        {
            AssertDeviceValid(_device);
            AssertRowValid(rowNumber);

            // Column 1 is low sensitivity and column 2 is high. For row 3 high, the index is 2*3+2
            // = 8.
            int index = (rowNumber - 1) * FLOWMAP_PARTS_COUNT + (highColumn ? 2 : 1);

            // The stored cell is scaled back up by sensorCount, so results are always multiples of
            // sensorCount.
            return _flowmap[index] * _device.sensorCount;
        }

        /// <summary>
        /// Sets coeff in flowmap on given row for given sensitivity
        /// </summary>
        /// <param name="rowNumber">Row number (valid from 1 to 6)</param>
        /// <param name="highColumn">
        /// True - coeff for high sensitivity
        /// False - coeff for low sensitivity
        /// </param>
        /// <param name="coeff">Coeff to set</param>
        public void SetCoeffInRow(int rowNumber, bool highColumn, uint coeff)
        {
            AssertDeviceValid(_device);
            AssertRowValid(rowNumber);

            int index = (rowNumber - 1) * FLOWMAP_PARTS_COUNT + (highColumn ? 2 : 1);
            float rav = coeff;
            // With sensorCount 3, a coeff of 10700 gives 3566.67, which is stored as 3567, and
            // GetCoeffInRow then returns 10701.
            _flowmap[index] = MathUtils.Round(rav / _device.sensorCount, MidpointRounding.AwayFromZero);
        }

        #endregion

        /// <summary>
        /// Rows are 1-based, 1-6. Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static void AssertRowValid(int rowNumber)
        {
            if (rowNumber <= 0 || rowNumber > FLOWMAP_ROWS)
            {
                throw new ArgumentOutOfRangeException(nameof(rowNumber), string.Format("{0} is not a valid row number, valid are 1-{1}", rowNumber, FLOWMAP_ROWS));
            }
        }

        /// <summary>
        /// Accepts 0-3. The byte copy methods add their own check, which also rejects 0.
        /// </summary>
        public static void AssertPartValid(int partNumber)
        {
            if (partNumber < 0 || partNumber > FLOWMAP_PARTS_COUNT)
            {
                throw new ArgumentOutOfRangeException(nameof(partNumber), string.Format("{0} is not a valid part number, valid are 0-{1}", partNumber, FLOWMAP_PARTS_COUNT));
            }
        }

        private struct RowInfo
        {
            public int row;
        }

        /// <summary>
        /// Checks device.flowmap, not the instance this is called through. It returns false at the
        /// first error box, or when the user answers Cancel to a warning, and true only when all
        /// three passes succeed. showUnusualValueWarning only controls the coefficient range
        /// warning.
        /// </summary>
        public static bool Validate
            (F2Device device, bool showUnusualValueWarning)
        {
            AssertDeviceValid(device);

            Flowmap flowmapObj = device.flowmap;
            float flowPreviousRow;
            // Starting at 0 lets row 1 pass the ascending check with any non-negative flow.
            float flowCurrentRow = 0;

            //Check flow in flowMap is ascending
            for (int rowNo = 1; rowNo <= FLOWMAP_ROWS; rowNo++)
            {
                flowPreviousRow = flowCurrentRow;
                flowCurrentRow = flowmapObj.GetFlowInRow(rowNo);

                // Infinite or NaN flows are rejected outright, with no option to continue.
                if (float.IsInfinity(flowCurrentRow) || float.IsNaN(flowCurrentRow))
                {
                    MessageBoxPresets.ShowError($"Хибний потік у рядку {rowNo}", device.ToString());
                    return false;
                }

                // Flows under 0.01 only warn. If the user presses OK, the row is still checked for
                // order.
                if (flowCurrentRow < 0.01f
                    && MessageBoxPresets.ShowWarning($"Потік {flowCurrentRow} у рядку {rowNo} надто малий", device.ToString(), System.Windows.Forms.MessageBoxButtons.OKCancel) != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                // Equal neighbouring flows pass; only a strict drop fails.
                if (flowCurrentRow < flowPreviousRow)
                {
                    MessageBoxPresets.ShowError($"Потік {flowCurrentRow} у рядку {rowNo} менший за попередній (має бути більше {flowPreviousRow})", device.ToString());
                    return false;
                }
            }

            //Check coeffs is not 0
            //Check coeffs are in reasonable range
            {
                // The local function captures row, and the loop below reuses this variable, so the
                // row named in the messages stays current.
                int row = 1;
                bool checkInRange(int value)
                {
                    // A zero coefficient is always an error, even when unusual-value warnings are
                    // off.
                    if (value == 0)
                    {
                        MessageBoxPresets.ShowError($"Нульовий коефіцієнт в рядку {row}", device.ToString());
                        return false;
                    }

                    if (!showUnusualValueWarning)
                    {
                        return true;
                    }

                    // Three open ranges pass silently, and their bounds, such as 13000, fall
                    // outside them. For example, 10700 passes and 7000 raises the warning.
                    if (value > 8100 && value < 13000) { return true; }
                    if (value > 4000 && value < 6200) { return true; }
                    if (value > 17500 && value < 22600) { return true; }

                    var message = $"Значення {value} в рядку {row} за звичайними межами";
                    // OK moves on to the next coefficient, and Cancel makes Validate return false.
                    return MessageBoxPresets
                        .ShowWarning(message + $"\nПродовжувати?", device.ToString(), System.Windows.Forms.MessageBoxButtons.OKCancel)
                        == System.Windows.Forms.DialogResult.OK;
                }

                for (row = 1; row <= FLOWMAP_ROWS; row++)
                {
                    bool res;
                    // Each row's low coefficient is checked before its high one, so the first bad
                    // value in table order is the one reported.
                    res = checkInRange(flowmapObj.GetCoeffInRow(row, false));
                    if(!res) { return false; }

                    res = checkInRange(flowmapObj.GetCoeffInRow(row, true));
                    if (!res) { return false; }
                }
            }

            //Check flowmap cells for 0
            int indexOf0 = Array.IndexOf(
                flowmapObj._flowmap, 0);
            // A final scan of the raw cells for any zero the checks above did not stop on. It
            // reports the 0-based cell index; for example, 4 is row 2's low coefficient.
            if (indexOf0 != -1)
            {
                MessageBoxPresets.ShowError(
                    $"Fallback check: ячейка {indexOf0} рівна 0",
                    device.ToString());
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// sensorCount, minute_ms and pulseVolume_ul must each be non-zero. They are checked in
        /// that order, and the first zero throws ArgumentException.
        /// </summary>
        private static void AssertDeviceValid(F2Device device)
        {
            if (device.sensorCount == 0)
            {
                throw new ArgumentException($"{device} is not a valid Device, sensorCount is 0", nameof(device));
            }

            if (device.minute_ms == 0)
            {
                throw new ArgumentException($"{device} is not a valid Device, minute_ms is 0", nameof(device));
            }

            if (device.pulseVolume_ul == 0)
            {
                throw new ArgumentException($"{device} is not a valid Device, pulseVolume is 0", nameof(device));
            }
        }

        #endregion

        internal string ToDebugString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Час датчика\tмкл (низький)\tмкл (високий)");
            for (int i = 0; i < FLOWMAP_ROWS; i++)
            {
                // Prints the raw stored cells, not scaled by sensorCount, one row per line.
                sb.AppendLine($"{_flowmap[(i * 3)]}\t\t{_flowmap[(i * 3) + 1]}\t\t{_flowmap[(i * 3) + 2]}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Two rows go to each part: rows 1-2 map to part 1, rows 3-4 to part 2 and rows 5-6 to
        /// part 3.
        /// </summary>
        public static int GetPartFromRow(int row)
        {
            AssertRowValid(row);
            return ((row - 1) / 2) + 1;
        }

        public string ToDbString()
        {
            // Produces 18 tab-separated fields, three per row: the flow with two decimals in the
            // current culture's number format, then the scaled low and high coefficients.
            return string.Join("\t",
                Enumerable.Range(1, Flowmap.FLOWMAP_ROWS).SelectMany(x => new[]
                {
                        GetFlowInRow(x).ToString("F2"),
                        GetCoeffInRow(x, false).ToString(),
                        GetCoeffInRow(x, true).ToString()
                }));
        }

        /// <summary>
        /// Returns a 1-based row number, not an array index. Distance is relative to currentFlow,
        /// and the strict comparison keeps the earlier row on ties. If currentFlow is 0, every
        /// distance is infinite or NaN, none is below double.MaxValue, and row 1 is returned.
        /// </summary>
        internal int FindClosestFlowIndex(double currentFlow)
        {
            double closestValue = double.MaxValue;
            int result = 1;
            for (int row = 1; row <= Flowmap.FLOWMAP_ROWS; row++)
            {
                double currentValue = MathUtils.Abs(GetFlowInRow(row) - currentFlow) / currentFlow;
                if (currentValue < closestValue)
                {
                    result = row;
                    closestValue = currentValue;
                }
            }
            return result;
        }

        internal void Reset()
        {
            // The default flows rise through 1, 2, 4, 8, 20 and 50 L/min, so they pass Validate's
            // ascending check. Every call goes through AssertDeviceValid, so Reset throws on an
            // invalid device.
            SetFlowInRow(001, 01.0f);
            SetFlowInRow(002, 02.0f);
            SetFlowInRow(003, 04.0f);
            SetFlowInRow(004, 08.0f);
            SetFlowInRow(005, 20.0f);
            SetFlowInRow(006, 50.0f);

            // All default coefficients lie inside the 8100-13000 band, so Validate raises no
            // unusual-value warning for them. Each is stored divided by sensorCount and rounded,
            // as in SetCoeffInRow.
            SetCoeffInRow(001, false, 10700);
            SetCoeffInRow(002, false, 10400);
            SetCoeffInRow(003, false, 10200);
            SetCoeffInRow(004, false, 10100);
            SetCoeffInRow(005, false, 10100);
            SetCoeffInRow(006, false, 10100);

            SetCoeffInRow(001, true, 10700);
            SetCoeffInRow(002, true, 10400);
            SetCoeffInRow(003, true, 10200);
            SetCoeffInRow(004, true, 10100);
            SetCoeffInRow(005, true, 10100);
            SetCoeffInRow(006, true, 10100);
        }
    }
}
