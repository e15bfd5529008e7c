/*
 * Message priorities; the handler compares them using their declaration order, from Low up to
 * Realtime.
 */
namespace Fenvato.SerialPortHandler
{

   public enum MessagePriority
   {
      Low,
      Normal,
      High,
      Realtime
   }
}
