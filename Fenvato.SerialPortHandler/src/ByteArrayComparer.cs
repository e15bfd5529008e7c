/*
 * Compares byte arrays by their contents, so the send queues can tell when a message with the same
 * bytes is already waiting.
 */
namespace Fenvato.SerialPortHandler
{
   using System.Collections.Generic;

   internal class ByteArrayComparer : IEqualityComparer<byte[]>
   {
      //-----------------------------------------------------------------
      public int GetHashCode(byte[] obj)
      {
         return obj.GetHashCode();
      }

      //-----------------------------------------------------------------
      public bool Equals(byte[] x, byte[] y)
      {
         // Two null arrays count as equal; a null and a non-null array do not.
         if (x == null)
            return y == null;

         if (y == null)
            return false;

         // Arrays of different lengths cannot match, so the byte loop is skipped.
         if (x.Length != y.Length)
            return false;

         for (var i = 0; i < x.Length; i++)
            if (x[i] != y[i])
               return false;


         return true;
      }
   }
}
