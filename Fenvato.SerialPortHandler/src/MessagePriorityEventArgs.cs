/*
 * Event data holding the new minimum priority each time MinMessagePriority is assigned.
 */
namespace Fenvato.SerialPortHandler
{
   using System;

   public class MessagePriorityEventArgs : EventArgs
   {
      public MessagePriorityEventArgs(MessagePriority priority)
      {
         Priority = priority;
      }

      public MessagePriority Priority { get; private set; }
   }
}
