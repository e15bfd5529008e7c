using FuelConfigurator.Logging;
using System.IO;
using System.Linq;
using System.Text;

namespace FuelConfigurator.Database
{
    // named text notes (a serial number, a camera...), one file per note: UserData/Notes/<name>.txt
    public class NotesDatabase
    {
        private const string NOTE_EXTENSION = ".txt";

        /// <summary>
        /// The path is relative, so it resolves against the process's current directory.
        /// </summary>
        private readonly string folder = Path.Combine("UserData", "Notes");

        /// <summary>
        /// Characters invalid in file names become '_', so names differing only in such characters
        /// share one note file.
        /// </summary>
        private string GetNoteFile(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(folder, name + NOTE_EXTENSION);
        }

        public bool NoteExists(string name) => File.Exists(GetNoteFile(name));

        // the note's text, or an empty string when there is none
        public string SearchNote(string name)
        {
            string file = GetNoteFile(name);
            return File.Exists(file) ? File.ReadAllText(file, Encoding.UTF8) : string.Empty;
        }

        public void WriteNote(string name, string text)
        {
            // Creating the folder first lets the first write succeed. An existing note is
            // overwritten.
            Directory.CreateDirectory(folder);
            File.WriteAllText(GetNoteFile(name), text, Encoding.UTF8);
            Logger.Log($"NotesDatabase: note '{name}' written");
        }

        public string[] GetAllNotesNames()
        {
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }

            // The names returned are the file names after sanitizing, which may differ from the
            // names notes were written under. The default string order is culture-sensitive.
            return Directory.GetFiles(folder, "*" + NOTE_EXTENSION)
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(x => x)
                .ToArray();
        }
    }
}
