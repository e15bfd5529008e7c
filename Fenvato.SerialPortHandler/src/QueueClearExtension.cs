/*
 * Empties a concurrent queue by dequeuing until a dequeue fails; items added during the loop may
 * also be removed.
 */
namespace Fenvato.SerialPortHandler
{
   using System.Collections.Concurrent;

   internal static class QueueClearExtension
   {
      //-----------------------------------------------------------------
      internal static void Clear(this ConcurrentQueue<byte[]> queue)
      {
         while (queue.TryDequeue(out _)) { }
      }
   }
}
