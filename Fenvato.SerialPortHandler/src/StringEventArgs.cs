/*
 * Event data for the handler's text messages; a plain string converts to it implicitly.
 */
namespace Fenvato.SerialPortHandler
{
   using System;

   public class StringEventArgs : EventArgs
   {
      public StringEventArgs(string str)
      {
         // A null string throws here.
         String = str ?? throw new ArgumentNullException(nameof(str));
      }

      public static implicit operator StringEventArgs(string str)
         => new StringEventArgs(str);

      public string String { get; set; }
   }
}
