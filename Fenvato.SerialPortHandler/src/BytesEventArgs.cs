/*
 * Carries a byte buffer and a timestamp for the handler's sent-data and received-data events.
 */
namespace Fenvato.SerialPortHandler
{
   using System;

   public class BytesEventArgs : EventArgs
   {
      //-----------------------------------------------------------------
      public BytesEventArgs(byte[] buffer, DateTime time)
      {
         // The array is stored by reference, so later changes to it show through these event args.
         Buffer = buffer;
         Time = time;
      }
      //-----------------------------------------------------------------
      public BytesEventArgs(byte[] buffer)
      {
         Buffer = buffer;
         // Without an explicit time, the local clock at construction is used.
         Time = DateTime.Now;
      }

      //-----------------------------------------------------------------
      public byte[] Buffer { get; set; }
      //-----------------------------------------------------------------
      public DateTime Time { get; set; }
   }
}
