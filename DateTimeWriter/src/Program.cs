using System;
using System.IO;
using System.Linq;

// Используйте это API для записи в файл текущего времени и даты.

namespace DateTimeWriter
{
    class Program
    {
        /// <summary>
        /// Точкой входа является метод Main(). В качестве аргумента используется ключ "/write".
        /// Происходит запись текущей даты и времени в файл "version.txt", с которым в дальнейшем работает извне
        /// данная программа.
        /// </summary>
        /// <param name="args">Массив аргументв, принимает "/write".</param>
        static void Main(string[] args)
        {
            // Exact, case-sensitive match; without "/write" nothing is written.
            if(args.Contains("/write"))
            {
                // Local time to the minute; the dots are literal separators.
                string dt = DateTime.Now.ToString("dd.MM.yyyy HH.mm");

                // Resolved against the working directory and replaces the previous contents.
                File.WriteAllText("version.txt", dt);
            }
        }
    }
}
