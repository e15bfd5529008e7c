using System;
using System.Linq;
using System.Windows.Forms;
using Fenvato.MathUtils;

namespace FuelConfigurator.Device
{
    /// <summary>
    /// Объем жидкости не колеблется и 100% соответствует
    /// установленному времени цикла (1 стандартная минута). 
    /// Величины времени на графике максимальной
    /// корректировки заканчиваются нулем в конце! 
    /// Между точками плавно соединяются прямыми,
    /// касательная - 45 градусов. 
    /// Таблица ограничена 6 точками. 
    /// Между временем цикла и коррекцией объема
    /// имеет место прямая зависимость. 
    /// Функция работает нормально только в режиме PRO!
    /// При переходе в режим STD коэффициенты остаются установленными.
    /// </summary>
    internal class VolumeCorrection
    {
        #region Private Properties

        /// <summary>
        /// F2Device, через который считывать данные
        /// </summary>
        private F2Device _device;

        /// <summary>
        /// Six rows, one ushort each, so a serialized table takes 6 * 2 = 12 bytes
        /// (PART_SIZE_BYTES).
        /// </summary>
        public const int CORRECTION_ROWS = 6;
        public const int CORRECTION_SIZE = CORRECTION_ROWS;
        public const int PART_SIZE_BYTES = CORRECTION_SIZE * sizeof(ushort);

        /// <summary>
        /// Coefficients are stored in thousandths: 1.000 is 1000, 0.5 is 500, 1.5 is 1500. The
        /// table starts all zero until it is read or set.
        /// </summary>
        private readonly ushort[] _table;

        #endregion

        /// <summary>
        /// The device is consulted only for its feature flag, on every GetCoeffInRow call.
        /// </summary>
        public VolumeCorrection(
            F2Device f2Device)
        {
            this._device = f2Device;
            _table = new ushort[CORRECTION_SIZE];
        }

        public void WriteToBytesArray(
            byte[] bytes, 
            int startPos)
        {
            // Only the space after startPos is checked. The 12 bytes are copied in host memory
            // order, the same order ReadFromBytesArray expects.
            if ((bytes.Length - startPos) < PART_SIZE_BYTES)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes), 
                    @"Not enough space for data");
            }
            Buffer.BlockCopy(
                _table, 0, 
                bytes, startPos, PART_SIZE_BYTES);
        }

        public void ReadFromBytesArray(
            byte[] bytes, 
            int startPos)
        {
            // Needs 12 bytes from startPos. The whole table is overwritten, with no range check of
            // the values read.
            if ((bytes.Length - startPos) < PART_SIZE_BYTES)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes), 
                    "Not enough data to read");
            }
            Buffer.BlockCopy(bytes, startPos, _table, 0, PART_SIZE_BYTES);
        }

        #region Get & Set methods

        /// <summary>
        /// Gets volume correction in given row for RS/CAN devices, 
        /// or default (1f) for DCAN
        /// </summary>
        /// <remarks>
        /// Example:
        /// - giving 1 means no correction (by row 1 = 0 microliters)
        /// - giving value greater than 1 means positive correction
        /// - giving value less than 1 means negative correction
        /// </remarks>
        /// <seealso cref="VolumeCorrection.GetCoeffInRow(int)"/>
        /// <param name="rowNumber">Correction row number (valid from 1 to 6)</param>
        /// <returns>
        /// Volume correction in given row for RS/CAN devices, 
        /// or default (1f) for DCAN</returns>
        public float GetCoeffInRow(int rowNumber)
        {
            VolumeCorrection.AssertRowValid(rowNumber);
            // Without the double volume correction feature the stored row is ignored and 1.0 (no
            // correction) is reported.
            if (_device.HasFeatureDoubleVolumeCorrection == false)
            {
                return 1f;
            }
            int tableIndex = rowNumber - 1;
            // Example: a stored 987 gives 0.987.
            return _table[tableIndex] / 1000f;
        }

        /// <summary>
        /// Sets volume correction in given row. Value will be clamped from 0.5 to 1.5 range.
        /// </summary>
        /// <seealso cref="VolumeCorrection.GetCoeffInRow(int)"/>
        /// <param name="rowNumber">Correction row number (valid from 1 to 6)</param>
        /// <param name="coeff">Coeff to set</param>
        public void SetCoeffInRow(int rowNumber, float coeff)
        {
            VolumeCorrection.AssertRowValid(rowNumber);
            int tableIndex = rowNumber - 1;
            // After clamping the value is 500..1500 in thousandths, so the cast to ushort cannot
            // overflow. Example: 0.9876 becomes 987.6, which rounds to 988.
            coeff = MathUtils.Clamp(coeff, 0.5f, 1.5f);
            _table[tableIndex] = (ushort)MathUtils.Round((coeff * 1000), MidpointRounding.AwayFromZero);
        }

        #endregion

        /// <summary>
        /// Rows are numbered from 1. Callers convert to a zero based index only after this check.
        /// </summary>
        public static void AssertRowValid(int rowNumber)
        {
            if (rowNumber <= 0 || rowNumber > CORRECTION_ROWS)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(rowNumber), 
                    string.Format(
                        "{0} is not a valid correction row number, valid are 1-{1}",
                        rowNumber,
                        CORRECTION_ROWS));
            }
        }
    }
}
