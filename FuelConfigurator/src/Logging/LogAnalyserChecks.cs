/*
 * Reads a diagnostic log, given as an array of lines, and appends Ukrainian diagnosis text to a
 * caller's StringBuilder, one check per public method. The bool checks find the newest line
 * holding a marker through LogAnalyserUtils.FindLastLineWith and report whether the port list,
 * connection, RS-485 scan or data fetch reached the expected state. The scan-start index from
 * CheckIfScan485Happened is the start the two "Ended" checks take, and that start and the end they
 * return bound the ranges the response checks walk. The void checks pair request lines (" > ")
 * with the response lines ("< ") after them. They sort responses by length, LLS CRC, header id and
 * command into per-address lists. They then print one sentence per non-empty list and choose a
 * closing verdict from those lists; nothing is kept between calls.
 */
using Fenvato.LLS_CRC;
using Fenvato.MathUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FuelConfigurator.Logging
{
    /// <summary>
    /// Stateless: each method only reads the log array and writes to the StringBuilder it is given.
    /// </summary>
    public static class LogAnalyserChecks
    {
        /// <summary>
        /// Returns false and appends advice when the newest port-refresh line reports zero ports or
        /// no refresh line exists; otherwise returns true and appends nothing.
        /// </summary>
        public static bool CheckIfSerialPortsFound(string[] log, StringBuilder stringBuilder)
        {
            // FindLastLineWith gives -1 when no line contains the text, which the check below
            // relies on.
            int i = LogAnalyserUtils.FindLastLineWith("=== Serial ports refresh", log);
            // Starts at 0 so that a missing refresh line ends in the no-ports branch; the number
            // is read after the time prefix, skipped by the 13-character length of the format
            // string.
            int j = 0;
            if (i >= 0) // no refresh line (the log was cleared): as if no port was found
                LogAnalyserUtils.TryFindNumber(log[i], "HH:mm:ss.fff ".Length, out j);
            // A count of zero, parsed or left at the default, means no port is available.
            if (j == 0)
            {
                stringBuilder.AppendLine("На даний момент програмою не виявлено жодного COM-порта. Будь ласка, натисніть кнопку \"Оновити список COM\" зліва.");
                stringBuilder.AppendLine("Якщо доступних COM-протів все одно не буде виявлено - перевірте ваше обладнання (вірогідно USB-COM адаптер), можливо для нього необхідні додаткові драйвери");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides the connection state only from the order of the newest connect,
        /// connect-exception and disconnect lines; a larger index means a more recent event.
        /// </summary>
        public static bool CheckIfConnectedToCOM(string[] log, StringBuilder stringBuilder)
        {
            int i = LogAnalyserUtils.FindLastLineWith("==== CONNECTING TO", log);
            int j = LogAnalyserUtils.FindLastLineWith("Exception when connecting to serial", log);
            // True when no connect line exists (i is -1, never above j) or an exception line comes
            // after the last connect. Example: connect at 120, exception at 125 gives 120 <= 125,
            // so the user is told they are not connected.
            if (i <= j)
            {
                stringBuilder.AppendLine("Зараз ви не підключені до жодного із COM-портів.");
                // The extra remark about a failed attempt is added when j is positive, i.e. an
                // exception line was found past the first log line.
                if (j > 0)
                {
                    stringBuilder.AppendLine("Остання спроба під'єднатися закінчилася помилкою.");
                }  
                stringBuilder.AppendLine("Спробуйте підключитися ще раз, перепід'єднайте адаптер до ПК, або підключіться до іншого COM-порта (якщо такі є)");
                return false;
            }

            // Reached only when the last connect is newer than any exception, so i is at least 0
            // here; a disconnect line after it means the port was closed again.
            int k = LogAnalyserUtils.FindLastLineWith("==== DISCONNECTED FROM", log);
            if (i <= k)
            {
                stringBuilder.AppendLine("Зараз ви не підключені до жодного із COM-портів.");
                stringBuilder.AppendLine("Будь ласка, виберіть потрібний порт у списку зліва вгорі, і натисніть кнопку \"Під'єднати\" під ним");
                return false;
            }

            // The last connect is newer than both the last exception and the last disconnect.
            return true;
        }

        /// <summary>
        /// Finds the newest scan-start line; lineIndex goes out as -1 when there is none, otherwise
        /// it is the start index for the end-marker checks and the response ranges.
        /// </summary>
        public static bool CheckIfScan485Happened(string[] log, StringBuilder stringBuilder, out int lineIndex)
        {
            lineIndex = LogAnalyserUtils.FindLastLineWith("Scanning RS-485 network", log);
            if (lineIndex == -1)
            {
                stringBuilder.AppendLine("Не виявлено жодного сканування мережі RS-485.  Будь ласка, натисніть кнопку \"Пересканувати\" вгорі");
                return false;
            }
            else
            {
                DateTime dateTime;
                // The time is only reported: a scan line without a readable time still counts, so
                // the method returns true in both branches.
                if (LogAnalyserUtils.TryGetTimeOf(log[lineIndex], out dateTime))
                {
                    stringBuilder.AppendLine($"Останнє сканування RS-485 відбулося о {dateTime:T}");
                }
                else
                {
                    stringBuilder.AppendLine("Сканування мережі RS-485 знайдене, але час не визначений");
                }
            }

            return true;
        }

        /// <summary>
        /// Confirms that the newest scan-finished line belongs to the scan that started at
        /// startLineIndex; the returned lineIndex closes the range for CheckDeviceScanResponses.
        /// </summary>
        public static bool CheckIfScan485Ended(string[] log, StringBuilder stringBuilder, int startLineIndex, out int lineIndex)
        {
            lineIndex = LogAnalyserUtils.FindLastLineWith(" RS-485 scanned ", log);
            // An end marker older than the start belongs to an earlier scan. Example: start at
            // 200, last end marker at 150 gives lineIndex -1 and false.
            if (startLineIndex > lineIndex) { lineIndex = -1; }
            if (lineIndex == -1)
            {
                stringBuilder.AppendLine("Сканування мережі RS-485 не завершене.");
                stringBuilder.AppendLine("Будь ласка, дочекайтеся його кінця. За необхідності повторіть сканування і проведіть аналіз ще раз");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as CheckIfScan485Ended, with the data-obtained line as the end marker; the
        /// returned index closes the range for CheckDevicesGetDataResponse.
        /// </summary>
        public static bool CheckIfDataReceivingEnded(string[] log, StringBuilder stringBuilder, int startLineIndex, out int lineIndex)
        {
            lineIndex = LogAnalyserUtils.FindLastLineWith(" Data from devices obtained ", log);
            // A data-obtained line that predates the scan start is discarded, so an older fetch
            // cannot pass as finished.
            if (startLineIndex > lineIndex) { lineIndex = -1; }
            if (lineIndex == -1)
            {
                stringBuilder.AppendLine("Отримання даних від лічиьників ще не завершене.");
                stringBuilder.AppendLine("Будь ласка, дочекайтеся його кінця. За необхідності повторіть сканування і проведіть аналіз ще раз");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sorts every response between the scan start and end lines into outcome lists and reports
        /// which addresses answered the serial-number request and which gave only faults. Each
        /// request line sets currentAddr, so a faulty response is charged to the address last
        /// polled, while a well-formed one is filed under the address byte it carries.
        /// </summary>
        public static void CheckDeviceScanResponses(string[] log, StringBuilder stringBuilder, int startLineIndex, int endLineIndex)
        {
            // One list per outcome; retries make addresses repeat, so every list is deduplicated
            // after the loop.
            var addrWithCorrectResponces = new List<int>();
            var corruptedResponsesAddress = new List<int>();
            var corruptedHeaderResponsesAddress = new List<int>();
            var sizeMismatchResponsesAddress = new List<int>();
            var newDeviceDataResponsesAddress = new List<int>();
            var wrongLengthResponsesAddress = new List<int>();
            var responceOneByteAddress = new List<int>();

            // Address of the most recent request; it stays 0 until the first request line, so
            // faults seen before any request are filed under 0.
            byte currentAddr = 0;
            // Both bounds are exclusive, so the start and end marker lines themselves are never
            // examined.
            for (int i = startLineIndex + 1; i < endLineIndex; i++)
            {
                string line = log[i];
                // A not-recognised line from the handler is charged to the address last polled.
                if (line.Contains("F2Handler: not recognised"))
                {
                    sizeMismatchResponsesAddress.Add(currentAddr);
                }
                else if (line.Contains(" > "))
                {
                    // Request lines only update currentAddr; a request line whose bytes cannot be
                    // read is ignored.
                    if (LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                    {
                        if (data.Length >= 4)
                        {
                            // The polled address comes from the H_PACKET_DEVICE_ADDR position of
                            // the request bytes.
                            currentAddr = data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR];
                        }
                        else
                        {
                            // A readable request shorter than four bytes throws, ending the whole
                            // analysis instead of skipping the line.
                            throw new Exception("CheckDeviceScanResponses - line.Contains(\" > \") but bytes.Length < 4");
                        }
                    }
                }
                else if (line.Contains("< ") && LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                {
				    // The response tests run in order and the first that fails picks the category,
				    // so a bad-CRC packet is never also tested for its header. Replies under four
				    // bytes are too short to hold a header and go to the fragment list.
				    if (data.Length < 4)
                    {
                        responceOneByteAddress.Add(currentAddr);
                    }
                    else if (!LlsCrcCalc.Check_LLS_CRC(data))
                    {
                        // CRC and header failures use currentAddr because the address byte of such
                        // a packet is not relied on.
                        corruptedResponsesAddress.Add(currentAddr);
                    }
                    else if (data[(int)HeaderBytes.H_PACKET_ID] != (byte)F2_header_id.H_PACKET_DEVICE_RESPONSE)
                    {
                        corruptedHeaderResponsesAddress.Add(currentAddr);
                    }
                    else if (data[(int)HeaderBytes.H_PACKET_COMMAND] != FuelConfigurator.Device.F2CommunicationHandler.CMD_READ_SERIAL)
                    {
                        // A valid response for a command other than CMD_READ_SERIAL is filed under
                        // its own address byte, not under currentAddr.
                        newDeviceDataResponsesAddress.Add(data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR]);
                    }
                    else
                    {
                        // Byte 3 is read as the count of bytes after the first four. Example:
                        // data[3] = 8 expects 12 bytes, so a 13-byte reply goes to the
                        // wrong-length list.
                        int typicalLength = data[3] + 4;
                        if (typicalLength != data.Length)
                        {
                            wrongLengthResponsesAddress.Add(data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR]);
                        }
                        else
                        {
                            // Only a valid serial-number reply whose length matches lands here.
                            addrWithCorrectResponces.Add(data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR]);
                        }
                    }
                }   
            }

            // Distinct then OrderBy gives each address once, in ascending order, for the joined
            // lists in the messages.
            responceOneByteAddress = responceOneByteAddress.Distinct().OrderBy(x => x).ToList();
            corruptedHeaderResponsesAddress = corruptedHeaderResponsesAddress.Distinct().OrderBy(x => x).ToList();
            sizeMismatchResponsesAddress = sizeMismatchResponsesAddress.Distinct().OrderBy(x => x).ToList();
            wrongLengthResponsesAddress = wrongLengthResponsesAddress.Distinct().OrderBy(x => x).ToList();
            newDeviceDataResponsesAddress = newDeviceDataResponsesAddress.Distinct().OrderBy(x => x).ToList();
            corruptedResponsesAddress = corruptedResponsesAddress.Distinct().OrderBy(x => x).ToList();

            // Valid replies with an unexpected command or a wrong length field still count as
            // answers, so those addresses are merged into the correct list.
            addrWithCorrectResponces = addrWithCorrectResponces.Union(newDeviceDataResponsesAddress).Union(wrongLengthResponsesAddress).Distinct().OrderBy(x => x).ToList();

			// Union also drops duplicates, so error_union holds each address seen in any outcome
			// exactly once, the correct ones included.
			var error_union = addrWithCorrectResponces.Union(responceOneByteAddress).Union(corruptedHeaderResponsesAddress).Union(corruptedResponsesAddress).Union(newDeviceDataResponsesAddress).Union(sizeMismatchResponsesAddress).ToList();
            // Addresses that appear only in fault lists and never with a usable reply.
            var addrWithErrorResponses = error_union.Where(x => !addrWithCorrectResponces.Contains(x)).ToList();


            // формируем сообщение
            if (responceOneByteAddress.Count > 1)
            {
                // Append leaves the line open, so the next category's sentence continues on the
                // same line.
                stringBuilder.Append("При опитуванні адрес " + String.Join(", ", responceOneByteAddress) + " отримано нерозпізнані уривки даних. Ці адреси опитано повторно.");
            }
            else if (responceOneByteAddress.Count > 0)
            {
                stringBuilder.Append($"При опитуванні адреси {responceOneByteAddress[0]} отримано нерозпізнані уривки даних. Адресу опитано повторно.");
            }

            // Each category prints a plural sentence with the joined list when it has several
            // addresses, or a singular one with its only address.
            if (corruptedResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("Відповіді від адрес " + String.Join(", ", corruptedResponsesAddress) + " були пошкоджені - неспівпадіння контрольних сум. Ці адреси опитано повторно.");
            }
            else if (corruptedResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"Відповідь від адреси {corruptedResponsesAddress[0]} була пошкоджена - неспівпадіння контрольної суми. Адресу опитано повторно.");
            }

            if (corruptedHeaderResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", corruptedHeaderResponsesAddress) + " отримано відповіді з некоректним заголовком. Ці адреси опитано повторно.");
            }
            else if (corruptedHeaderResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {corruptedHeaderResponsesAddress[0]} отримано відповідь із некоректним заголовком. Адресу опитано повторно.");
            }

            if (sizeMismatchResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", sizeMismatchResponsesAddress) + " отримано відповіді, розмір яких не співпадає з шаблоном протоколу. Ці адреси опитано повторно.");
            }
            else if (sizeMismatchResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {sizeMismatchResponsesAddress[0]} отримано відповідь, розмір якої не співпадає з шаблоном протоколу. Адресу опитано повторно.");
            }

            // These addresses are also in the merged correct list, so they show up both here and
            // in the verdict.
            if (newDeviceDataResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", newDeviceDataResponsesAddress) + " отримано коректну, проте неочікувану відповідь. Пристрої створено, а серійні номери запитано повторно.");
            }
            else if (newDeviceDataResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {newDeviceDataResponsesAddress[0]} отримано коректну, проте неочікувану відповідь. Пристрій створено, а серійний номер запитано повторно.");
            }

            // Wrong-length addresses are reported here and also listed among the correct answers
            // below.
            if (wrongLengthResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("Повідомлення із серійним номером від адрес " + String.Join(", ", wrongLengthResponsesAddress) + " містили помилки у полі довжини. Пристрої створено, довжину автоматично виправлено");
            }
            else if (wrongLengthResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"Повідомлення із серійним номером від адреси {wrongLengthResponsesAddress[0]} містило помилку у полі довжини. Пристрій створено, довжину автоматично виправлено");
            }


			// готовим данные для оценки ситуации

			bool maxTransmissionAttemptsFlag = addrWithCorrectResponces.Count > 0;
			// The flag above is true when any address answered correctly; this one is true when
			// error_union is no larger than the correct list, i.e. no address had only faults.
			// Example: correct {3,5}, corrupted {5} gives union {3,5}, 2 = 2, true; adding
			// corrupted {7} gives 3 ≠ 2, false.
			bool transmissionFailuresExistsFlag = error_union.Count == addrWithCorrectResponces.Count;
			// True only when no address was seen at all: no correct address and an error_union of
			// the same size, hence empty.
			bool singleTransmissionAttemptsSuccessFlag = !maxTransmissionAttemptsFlag && transmissionFailuresExistsFlag;
			// The wrong-length list is left out here, so wrong-length replies alone still count as
			// a fault-free run.
			bool everythingEmpty = responceOneByteAddress.Count == 0 && corruptedHeaderResponsesAddress.Count == 0 && corruptedResponsesAddress.Count == 0 && sizeMismatchResponsesAddress.Count == 0 && newDeviceDataResponsesAddress.Count == 0;






			// A blank line separates the per-category notes above from the verdict paragraph
			// below.
			stringBuilder.AppendLine();

            // общая ситуация без ошибок
            if (everythingEmpty)
            {
                // No fault lists and no correct address means nothing was received, so the text
                // lists power, mode, port and wiring checks.
                if (singleTransmissionAttemptsSuccessFlag)
                {
                    stringBuilder.AppendLine("Будь-якої активності на лінії зв'язку не виявлено.");
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("- Перевірте наявність живлення у пристроїв F2");
                    stringBuilder.AppendLine("- Упевніться що вони не знаходяться у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                    stringBuilder.AppendLine("- Перевірте COM-порт, який ви використовуєте, перепідключіться до нього.  Спробуйте обрати інший, якщо доступно кілька");
                    stringBuilder.AppendLine("- Перевірте підключення COM-адаптера до мережі RS-485.  Стандартна колірна схема:  485A-жовтий, 485B - зелений (або білий)");
                    stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
                }
                else
                {
                    // Correct answers exist and no fault category is filled; the hints cover
                    // devices that did not answer.
                    stringBuilder.AppendLine("Отримано коректні відповіді із серійниками від адрес " + String.Join(", ", addrWithCorrectResponces));
                    stringBuilder.AppendLine("Активність чи помилки прийому на інших адресах під час сканування серійних номерів не виявлені");
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("Якщо це не всі підключені пристрої");
                    stringBuilder.AppendLine("- перевірте наявність живлення у інших пристроїв F2");
                    stringBuilder.AppendLine("- упевніться що вони не знаходяться у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                    stringBuilder.AppendLine("- спробуйте підключати лічильники, які не знаходяться, по одному. Імовірно кілька пристроїв мають однакову адресу.");
                }
            }

            // полная неоравильность активнсти
            else if (!maxTransmissionAttemptsFlag)
            {
                // Faults were seen but no address ever answered correctly.
                stringBuilder.AppendLine("Програма не отримала жодної коректної відповіді на запити сканування. Повторні запити не покращили ситуацію.");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }

            // наличие помарок на линии
            else if (maxTransmissionAttemptsFlag && !transmissionFailuresExistsFlag)
            {
                // Some addresses answered correctly while others produced only faults;
                // addrWithErrorResponses names the latter.
                stringBuilder.AppendLine("Отримано коректні відповіді із серійниками від адрес " + String.Join(", ", addrWithCorrectResponces));
                stringBuilder.AppendLine("Жодне повідомлення (у тому числі повтори) з адрес " + String.Join(", ", addrWithErrorResponses) + " не було коректною відповіддю, і вони відкинуті у зв'язку з помилками вище");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Наявність помилок свідчить про неоптимальну роботу компонентів");
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує нормальну комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Спробуйте підключати по одному ті лічильники, які не знаходиться скануванням, можливо інші займають їх адресу");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }

            // все хорошо, но немного плохо
            else if (transmissionFailuresExistsFlag)
            {
                // Faults occurred, but each faulty address also has a correct answer, so the text
                // says the retries succeeded.
                stringBuilder.AppendLine("Отримано коректні відповіді із серійниками від адрес " + String.Join(", ", addrWithCorrectResponces));
                stringBuilder.AppendLine("Операції, що закінчилися помилками, були успішно повторені");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Наявність помилок може свідчити про неоптимальну роботу компонентів");
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує нормальну комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }

            // какая-то ситуация, не предусмотренная логикой
            else
            {
                stringBuilder.AppendLine("Ситуація 27/1 - текст не підготовлений");
            }
        }

        /// <summary>
        /// Checks the data-sync phase between two line indexes, both exclusive. It does not test
        /// commands or lengths, and it also counts requests that got no response line before the
        /// next request.
        /// </summary>
        public static void CheckDevicesGetDataResponse(string[] log, StringBuilder stringBuilder, int startLineIndex, int endLineIndex)
        {
            // Here this list holds addresses whose request went unanswered.
            var addrWithErrorResponses = new List<int>();
            var corruptedResponsesAddress = new List<int>();
            var corruptedHeaderResponsesAddress = new List<int>();
            var sizeMismatchResponsesAddress = new List<int>();
            var responceOneByteAddress = new List<int>();

            byte currentAddr = 0;
            // live is true from a parsed request until a response line is parsed; liveWarn records
            // whether any device warning line occurs in the range.
            bool live = false;
            bool liveWarn = false;
            for (int i = startLineIndex + 1; i < endLineIndex; i++)
            {
                string line = log[i];
                if (line.Contains("F2Handler: not recognised"))
                {
                    sizeMismatchResponsesAddress.Add(currentAddr);
                }
                else if (line.Contains("WRN: device "))
                {
                    // The warning only changes the closing text, and only when some fault was also
                    // found.
                    liveWarn = true;
                }
                else if (line.Contains(" > "))
                {
                    // Tested before currentAddr changes, so the unanswered request is charged to
                    // the address polled before; 0 means no request yet. Example: a request to 4
                    // followed by a request to 6 with no response between adds 4.
                    if (live && currentAddr != 0)
                    {
                        addrWithErrorResponses.Add(currentAddr);
                    }

                    if (LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                    {
                        // Set before the length test; a short request throws in any case.
                        live = true;
                        if (data.Length >= 4)
                        {
                            currentAddr = data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR];
                        }
                        else
                        {
                            // A readable request shorter than four bytes aborts the analysis, as
                            // in the scan check.
                            throw new Exception("CheckDeviceScanResponses - line.Contains(\" > \") but bytes.Length < 4");
                        }
                    }
                }
                else if (line.Contains("< ") && LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                {
                    // Any parsed response clears live, even one that fails the tests below, so
                    // such a request is not also counted as unanswered.
                    live = false;
                    if (data.Length < 4)
                    {
                        responceOneByteAddress.Add(currentAddr);
                    }
                    else if (!LlsCrcCalc.Check_LLS_CRC(data))
                    {
                        corruptedResponsesAddress.Add(currentAddr);
                    }
                    else if (data[(int)HeaderBytes.H_PACKET_ID] != (byte)F2_header_id.H_PACKET_DEVICE_RESPONSE)
                    {
                        corruptedHeaderResponsesAddress.Add(currentAddr);
                    }
                }
            }

            // A request still waiting when the range ends is not recorded, since only a following
            // request adds to the unanswered list. The lists are then deduplicated and sorted for
            // display.
            responceOneByteAddress = responceOneByteAddress.Distinct().OrderBy(x => x).ToList();
            corruptedHeaderResponsesAddress = corruptedHeaderResponsesAddress.Distinct().OrderBy(x => x).ToList();
            sizeMismatchResponsesAddress = sizeMismatchResponsesAddress.Distinct().OrderBy(x => x).ToList();
            corruptedResponsesAddress = corruptedResponsesAddress.Distinct().OrderBy(x => x).ToList();
            addrWithErrorResponses = addrWithErrorResponses.Distinct().OrderBy(x => x).ToList();


            // формируем сообщение
            if (responceOneByteAddress.Count > 1)
            {
                // Append leaves the line open, so the next sentence follows on the same line.
                stringBuilder.Append("При синхронізації даних від адрес " + String.Join(", ", responceOneByteAddress) + " у відповідь на деякі запити отримано нерозпізнані уривки даних. Відповіді ігноровано, виконані повторні спроби синхронізації");
            }
            else if (responceOneByteAddress.Count > 0)
            {
                stringBuilder.Append($"При синхронізації даних від адреси {responceOneByteAddress[0]} у відповідь на деякі запити отримано нерозпізнані уривки даних. Виконані повторні спроби синхронізації");
            }

            if (corruptedResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При синхронізації даних відповіді на деякі запити від адрес " + String.Join(", ", corruptedResponsesAddress) + " були пошкоджені - неспівпадіння контрольних сум. Відповіді ігноровано, виконані повторні спроби синхронізації");
            }
            else if (corruptedResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"ВПри синхронізації даних відповідь на деякі запити від адреси {corruptedResponsesAddress[0]} була пошкоджена - неспівпадіння контрольної суми. Відповідь ігноровано, виконані повторні спроби синхронізації");
            }

            if (corruptedHeaderResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При синхронізації даних від адрес " + String.Join(", ", corruptedHeaderResponsesAddress) + " на деякі запити отримано відповіді з некоректним заголовком. Відповіді ігноровано, виконані повторні спроби синхронізації");
            }
            else if (corruptedHeaderResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При синхронізації даних від адреси {corruptedHeaderResponsesAddress[0]} на деякі запити отримано відповідь із некоректним заголовком. Відповідь ігноровано, виконані повторні спроби синхронізації");
            }

            if (sizeMismatchResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При синхронізації даних від адрес " + String.Join(", ", sizeMismatchResponsesAddress) + " на деякі запити отримано відповіді, розмір яких не співпадає з шаблоном протоколу. Відповіді ігноровано, виконані повторні спроби синхронізації");
            }
            else if (sizeMismatchResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При синхронізації даних від адреси {sizeMismatchResponsesAddress[0]} на деякі запити отримано відповідь, розмір якої не співпадає з шаблоном протоколу. Відповідь ігноровано, виконані повторні спроби синхронізації");
            }

            // Unanswered requests are reported last, after the response-fault categories.
            if (addrWithErrorResponses.Count > 1)
            {
                stringBuilder.AppendLine("При синхронізації даних від адрес " + String.Join(", ", addrWithErrorResponses) + " на деякі запити не було отримано ніякої відповіді у відведений час. Виконані повторні спроби синхронізації");
            }
            else if (addrWithErrorResponses.Count > 0)
            {
                stringBuilder.AppendLine($"При синхронізації даних від адреси {addrWithErrorResponses[0]} на деякі запити не було отримано ніякої відповіді у відведений час. Виконані повторні спроби синхронізації");
            }

            // готовим данные для оценки ситуации

            bool everythingEmpty = responceOneByteAddress.Count == 0 && corruptedHeaderResponsesAddress.Count == 0 && corruptedResponsesAddress.Count == 0 && sizeMismatchResponsesAddress.Count == 0 && addrWithErrorResponses.Count == 0;

            // Separates the per-category notes from the summary paragraph.
            stringBuilder.AppendLine();
            // The empty test covers all five lists, the unanswered one included.
            if (everythingEmpty)
            {
                stringBuilder.AppendLine("Помилки прийому не виявлені, усі отримані відповіді коректні");
                stringBuilder.AppendLine("Запитів без відповіді не виявлено");

            }
            else
            {
                // The sync-warning paragraph is printed only alongside faults; a warning with no
                // faults adds nothing.
                if (liveWarn)
                {
                    stringBuilder.AppendLine("Лог містить записи про неможливість синхронізації із частиною пристроїв");
                    stringBuilder.AppendLine("Пристрої, для яких ще не отримано усі необхідні дані, мають відмітку ! перед серійним номером");
                    stringBuilder.AppendLine("Програма продовжує намагатися отримати ці дані, якщо функція 'автооновлення' активна");
                    stringBuilder.AppendLine("Щойно необхідні дані будуть отримані, відмітка ! зникне");
                    stringBuilder.AppendLine();
                }

                stringBuilder.AppendLine("Наявність помилок може свідчити про неоптимальну роботу компонентів");
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує нормальну комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Спробуйте підключати по одному ті лічильники, у яких нестабільне зчитування - можливо інші займають їх адресу");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }
        }

        /// <summary>
        /// Examines only log lines from startLineIndex to the end whose time is at most one minute
        /// before now, with the same request/response pairing as the sync check plus a list of
        /// correct responders.
        /// </summary>
        public static void CheckConnectionLogLastMinute(string[] log, StringBuilder stringBuilder, int startLineIndex)
        {
            // now is read once, so every line is measured against the same moment.
            var now = DateTime.Now;
            var addrWithCorrectResponces = new List<int>();
            var addrWithNoResponces = new List<int>();
            var corruptedResponsesAddress = new List<int>();
            var corruptedHeaderResponsesAddress = new List<int>();
            var sizeMismatchResponsesAddress = new List<int>();
            var responceOneByteAddress = new List<int>();

            byte currentAddr = 0;
            bool live = false;
            // This loop starts at startLineIndex itself, not the line after it, and runs to the
            // last line.
            for (int i = startLineIndex; i < log.Length; i++)
            {
                string line = log[i];
                // Lines without a readable time are skipped entirely, request and response lines
                // included.
                if (LogAnalyserUtils.TryGetTimeOf(line, out DateTime lineTime))
                {
                    // A line time later than now gives a negative span and also passes.
                    if ((now - lineTime).TotalMinutes <= 1)
                    {
                        // Here a not-recognised line counts only after a request has set a
                        // non-zero address.
                        if (line.Contains("F2Handler: not recognised") && currentAddr > 0)
                        {
                            sizeMismatchResponsesAddress.Add(currentAddr);
                        }
                        else if (line.Contains(" > "))
                        {
                            // A new request while live is still set marks the previous address as
                            // unanswered.
                            if (live && currentAddr != 0)
                            {
                                addrWithNoResponces.Add(currentAddr);
                            }

                            if (LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                            {
                                live = true;
                                if (data.Length >= 4)
                                {
                                    currentAddr = data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR];
                                }
                                else
                                {
                                    throw new Exception("CheckDeviceScanResponses - line.Contains(\" > \") but bytes.Length < 4");
                                }
                            }
                        }
                        else if (line.Contains("< ") && LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message))
                        {
                            // Any parsed response clears live, whatever its checks give.
                            live = false;
                            if (data.Length < 4)
                            {
                                responceOneByteAddress.Add(currentAddr);
                            }
                            else if (!LlsCrcCalc.Check_LLS_CRC(data))
                            {
                                corruptedResponsesAddress.Add(currentAddr);
                            }
                            else if (data[(int)HeaderBytes.H_PACKET_ID] != (byte)F2_header_id.H_PACKET_DEVICE_RESPONSE)
                            {
                                corruptedHeaderResponsesAddress.Add(currentAddr);
                            }
                            else
                            {
                                // Correct responders are filed by their own address byte; any
                                // command qualifies here.
                                addrWithCorrectResponces.Add(data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR]);
                            }
                        }
                    }
                }
            }

            corruptedResponsesAddress = corruptedResponsesAddress.Distinct().OrderBy(x => x).ToList();
            corruptedHeaderResponsesAddress = corruptedHeaderResponsesAddress.Distinct().OrderBy(x => x).ToList();
            sizeMismatchResponsesAddress = sizeMismatchResponsesAddress.Distinct().OrderBy(x => x).ToList();
            responceOneByteAddress = responceOneByteAddress.Distinct().OrderBy(x => x).ToList();
            addrWithNoResponces = addrWithNoResponces.Distinct().OrderBy(x => x).ToList();
            addrWithCorrectResponces = addrWithCorrectResponces.Distinct().OrderBy(x => x).ToList();
            // Holds the correct addresses together with every address in a response-fault list;
            // the unanswered list is left out.
            List<int> addrWithErrorResponses = addrWithCorrectResponces.Union(corruptedResponsesAddress).Union(corruptedHeaderResponsesAddress).Union(sizeMismatchResponsesAddress).Union(responceOneByteAddress).ToList();

            // The heading line is written before any result.
            stringBuilder.AppendLine("Проводиться аналіз останньої хвилини роботи...");
            // формируем сообщение
            if (responceOneByteAddress.Count > 1)
            {
                stringBuilder.Append("У відповідь на запити до адрес " + String.Join(", ", responceOneByteAddress) + " надходять нерозпізнані уривки даних");
            }
            else if (responceOneByteAddress.Count > 0)
            {
                stringBuilder.Append($"У відповідь на запити до адреси {responceOneByteAddress[0]} надходять нерозпізнані уривки даних");
            }



            if (corruptedResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("Відповіді від адрес " + String.Join(", ", corruptedResponsesAddress) + " були пошкоджені - неспівпадіння контрольних сум");
            }
            else if (corruptedResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"Відповіді від адреси {corruptedResponsesAddress[0]} були пошкоджені - неспівпадіння контрольних сум");
            }

            if (corruptedHeaderResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", corruptedHeaderResponsesAddress) + " отримано відповіді з некоректним заголовком");
            }
            else if (corruptedHeaderResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {corruptedHeaderResponsesAddress[0]} отримано відповідь із некоректним заголовком");
            }

            if (sizeMismatchResponsesAddress.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", sizeMismatchResponsesAddress) + " отримано відповіді, розмір яких не співпадає з шаблоном протоколу");
            }
            else if (sizeMismatchResponsesAddress.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {sizeMismatchResponsesAddress[0]} отримано відповідь, розмір якої не співпадає з шаблоном протоколу");
            }

            if (addrWithNoResponces.Count > 1)
            {
                stringBuilder.AppendLine("При опитуванні адрес " + String.Join(", ", addrWithNoResponces) + " на деякі запити не було отримано відповіді у відведений час");
            }
            else if (addrWithNoResponces.Count > 0)
            {
                stringBuilder.AppendLine($"При опитуванні адреси {addrWithNoResponces[0]} на деякі запити не було отримано відповіді у відведений час");
            }

            // Same flag logic as in the scan check; the equal-count test uses the union above, so
            // unanswered addresses do not affect it.
            bool maxTransmissionAttemptsFlag = addrWithCorrectResponces.Count > 0;
            bool transmissionFailuresExistsFlag = addrWithErrorResponses.Count == addrWithCorrectResponces.Count;
            // True only when there is no correct address and no response-fault address.
            bool singleTransmissionAttemptsSuccessFlag = !maxTransmissionAttemptsFlag && transmissionFailuresExistsFlag;
            // Unlike the union above, the unanswered list does count toward this test.
            bool everythingEmpty = corruptedResponsesAddress.Count == 0 && corruptedHeaderResponsesAddress.Count == 0 && sizeMismatchResponsesAddress.Count == 0 && responceOneByteAddress.Count == 0 && addrWithNoResponces.Count == 0;

            stringBuilder.AppendLine();
            // общая ситуация без ошибок
            if (everythingEmpty)
            {
                // Nothing at all in the window: neither answers nor faults, so the hints point to
                // auto-refresh or absent devices.
                if (singleTransmissionAttemptsSuccessFlag)
                {
                    stringBuilder.AppendLine("Помилок, як і будь-якої активності на лінії зв'язку протягом останньої хвилини не виявлено");
                    stringBuilder.AppendLine("- Перевірте стан галочки 'Автооновлення' вгорі, можливо вона вимкнена?");
                    stringBuilder.AppendLine("- Можливо, пристроїв немає взагалі?  За необхідності спробуйте інший тип аналізу");
                }
                else
                {
                    stringBuilder.AppendLine("Протягом останньої хвилини отримано коректні відповіді від адрес " + String.Join(", ", addrWithCorrectResponces));
                    stringBuilder.AppendLine("Помилки прийому не виявлені");
                }
            }

            // полная неоравильность активнсти
            else if (!maxTransmissionAttemptsFlag)
            {
                // Faults or missed responses in the window, with no correct answer.
                stringBuilder.AppendLine("Програма не отримала жодної коректної відповіді протягом останньої хвлини");
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }

            // все хорошо, но немного плохо
            else
            {
                // This branch needs at least one correct address, so index 0 below always exists.
                if (addrWithCorrectResponces.Count > 1)
                {
                    stringBuilder.AppendLine("Отримано коректні відповіді із серійниками від адрес " + String.Join(", ", addrWithCorrectResponces));
                }
                else
                {
                    stringBuilder.AppendLine($"Отримано коректну відповідь із серійником від адреси {addrWithCorrectResponces[0]}");
                }

                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Наявність помилок свідчить про неоптимальну роботу компонентів");
                stringBuilder.AppendLine("- Перевірте, чи не знаходяться деякі пристрої у режимі CAN (у режимі RS світлодіод живлення червоний, у CAN - зелений)");
                stringBuilder.AppendLine("Одночасна робота пристроїх у режимах RS і CAN на одній лінії зв'язку порушує нормальну комунікацію для обох");
                stringBuilder.AppendLine("- Перевірте фізичний стан лінії RS-485 (поганий контакт, обірваний дріт і т. ін.)");
                stringBuilder.AppendLine("- Спробуйте підключати по одному ті лічильники, які відображаються вимкненими - можливо два пристрої займають одну й ту ж адресу");
                stringBuilder.AppendLine("- Зверніться до техпідтримки M2M і надайте їм лог-файл для отримання більш детальних роз'яснень");
            }
        }

        /// <summary>
        /// Judges one device from its recent valid data replies: counts messages by flow direction
        /// and checks whether each of three Hall sensor bits was seen both set and cleared during
        /// the two minutes before now.
        /// </summary>
        public static void CheckDeviceWorkProperly(string[] log, StringBuilder stringBuilder, int startLineIndex, int address)
        {
            // Accepts addresses 1 to 40; anything else gets a message and an early return.
            if (address <= 0 || address > 40)
            {
                stringBuilder.Append($"Обрана адреса ({address}) не є допустимою адресою пристрою. Спробуйте ще раз, але оберіть лічиьник для аналізу");
                return;
            }

            var now = DateTime.Now;
            // Message counts by flow sign, and per sensor whether its bit was ever seen on and
            // ever seen off.
            int posDir = 0, negDir = 0, stopDir = 0;
            bool h1On = false, h2On = false, h3On = false;
            bool h1Off = false, h2Off = false, h3Off = false;

            for (int i = startLineIndex; i < log.Length; i++)
            {
                string line = log[i];
                if (LogAnalyserUtils.TryGetTimeOf(line, out DateTime lineTime))
                {
                    TimeSpan ts = now - lineTime;
                    // Uses only lines timed within two minutes that hold a response of at least
                    // four bytes with a valid CRC, the device-response id, the chosen address and
                    // command CMD_GET_MIN_REQUIRED; && stops at the first false test, so no header
                    // byte is read before the length test.
                    if (ts.TotalMinutes <= 2 && line.Contains("< ") && LogAnalyserUtils.TryGetBytes(line, out byte[] data, out string message) && data.Length >= 4 && LlsCrcCalc.Check_LLS_CRC(data) && data[(int)HeaderBytes.H_PACKET_ID] == (byte)F2_header_id.H_PACKET_DEVICE_RESPONSE && data[(int)HeaderBytes.H_PACKET_DEVICE_ADDR] == address && data[(int)HeaderBytes.H_PACKET_COMMAND] == FuelConfigurator.Device.F2CommunicationHandler.CMD_GET_MIN_REQUIRED)
                    {
                        // A new F2Device per message, so each reading is parsed into its own
                        // object.
                        var device = new FuelConfigurator.Device.F2Device(address);
                        if (FuelConfigurator.Device.F2CommunicationHandler.TryParseBufferStatic(data, device))
                        {
                            // A band of ±0.001 around zero counts as stopped. Example: 0.0005
                            // counts as stopped, -0.002 as reverse.
                            if (device.Flowrate > 0.001)
                            {
                                posDir++;
                            }
                            else if (device.Flowrate < -0.001)
                            {
                                negDir++;
                            }
                            else
                            {
                                stopDir++;
                            }

                            // Each sensor is one bit of hall_states; masking with its hall_dev
                            // flag is non-zero when that sensor is active.
                            int hall1 = device.hall_states & (int)hall_dev.HALL_1_SENSOR;
                            // The on and off flags only go from false to true, so the order of
                            // readings does not matter.
                            if (!h1On && hall1 > 0)
                            {
                                h1On = true;
                            }
                            if (!h1Off && hall1 == 0)
                            {
                                h1Off = true;
                            }

                            int hall2 = device.hall_states & (int)hall_dev.HALL_2_SENSOR;
                            if (!h2On && hall2 > 0)
                            {
                                h2On = true;
                            }
                            if (!h2Off && hall2 == 0)
                            {
                                h2Off = true;
                            }

                            int hall3 = device.hall_states & (int)hall_dev.HALL_3_SENSOR;
                            if (!h3On && hall3 > 0)
                            {
                                h3On = true;
                            }
                            if (!h3Off && hall3 == 0)
                            {
                                h3Off = true;
                            }


                        }
                    }
                }
            }

            // A sensor is confirmed only when both states were seen, i.e. it switched at least
            // once.
            bool h1Full = h1On && h1Off;
            bool h2Full = h2On && h2Off;
            bool h3Full = h3On && h3Off;
            // The forward count is printed even when zero; the stopped and reverse counts only
            // when non-zero.
            stringBuilder.Append($"Протягом останніх двох хвилин зафіксовано {posDir} повідомлень з потоком уперед");
            if (stopDir > 0) { stringBuilder.Append($", {stopDir} повідомлень з потоком рівним нулю"); }
            if (negDir > 0) { stringBuilder.Append($" та {negDir} повідомлень зі зворотнім потоком"); }
            stringBuilder.AppendLine();
            // The direction verdicts are separate ifs, but their conditions exclude each other, so
            // at most one prints.
            if (posDir > 0 && negDir == 0) { stringBuilder.AppendLine("Були оберти лише у один бік (уперед), що може свідчити про нормальну роботу"); }
            if (negDir > 0 && posDir == 0) { stringBuilder.AppendLine("Були оберти лише у один бік (назад), що може свідчити про нормальну роботу, але можливо потрібно увімкнути \"реверс\" у налаштуваннях"); }
            // Reverse counts above 2% of forward counts mean mixed direction. Example: posDir 100
            // gives a threshold of 2, so negDir 3 prints this and negDir 1 prints no direction
            // verdict at all.
            if (posDir > 0 && negDir > posDir * 0.02f) { stringBuilder.AppendLine("Були зафіксовані оберти у обидві сторони. Це може бути спричинене або зупинками потоку палива (і його відтоком назад), або несправністю датчиків Холла (порушення порядку роботи з-за відмови одного з них)"); stringBuilder.AppendLine("Для точної перевірки потік через лічильник має залишатися постійним (буз зупинок) протягом двох хвилин"); }
            if (stopDir > 0 && negDir == 0 && posDir == 0) { stringBuilder.AppendLine("Згідно з повідомленнями, протягом останніх двох хвилин лічильник був зупинений. Працездатність визначити неможливо"); }

            stringBuilder.AppendLine();
            // Checked before the stopped case, so three confirmed sensors win even when every
            // counted message showed zero flow.
            if (h1Full && h2Full && h3Full)
            {
                stringBuilder.AppendLine("Підтверджена робота усіх трьох датчиків Холла");
            }
            else if (stopDir > 0 && negDir == 0 && posDir == 0)
            {
                stringBuilder.AppendLine("Для перевірки датчиків Холла необхідно, щоб шайба лічильника оберталася");
            }
            else
            {
                stringBuilder.AppendLine("За час спостереження не було спрацювань принаймні у одного датчика Холла.");
                stringBuilder.AppendLine("Може бути зумовлене вивисоким потоком палива (оптимально для перевірки швидкість - 3-10 л/год), малим часом роботи (лічильник має попрацювати з хвилину, перш ніж проводити мперевірку) або ж несправністю датчика.");
                // Lists each sensor that did not show both states.
                if (!h1Full) { stringBuilder.AppendLine($"U1 - жодної зміни стану"); }
                if (!h2Full) { stringBuilder.AppendLine($"U2 - жодної зміни стану"); }
                if (!h3Full) { stringBuilder.AppendLine($"U3 - жодної зміни стану"); }
            }

            stringBuilder.AppendLine();
            // The calibration note is appended in every case once the address is valid.
            stringBuilder.AppendLine("Точність роботи також прямо залежить від правильності коефіцієнтів у таблиці калібровки. У випадку, якщо з лічильником немає апаратних проблем - варто провести перекалібровку або корекцію коефіцієнтів");
        }
    }
}
