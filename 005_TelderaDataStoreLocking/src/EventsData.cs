using System.Collections.Generic;

namespace Teldera.DataStore.Locking
{
	/// <summary>
	/// Queue of deferred notifications that is drained in insertion order once the outermost lock
	/// is released.
	/// </summary>
	internal class EventsData
	{
		/// <summary>
        /// Stores the invocators and event arguments for latter invocation.
        /// </summary>
        private readonly LinkedList<KeyValuePair<IEventInvocator, System.EventArgs>> InvocatorsAndEventsArgsList = new LinkedList<KeyValuePair<IEventInvocator, System.EventArgs>>();

        /// <summary>
        /// Creates a <see cref="EventsData"/> instance.
        /// </summary>
		public EventsData()
        {
        }

		internal void AddEvent(IEventInvocator sender, System.EventArgs eventArgs)
        {
            // Appending to the tail keeps events in the order they were raised, and
            // RemoveFirstEvent takes them from the head.
            InvocatorsAndEventsArgsList.AddLast(new KeyValuePair<IEventInvocator, System.EventArgs>(sender, eventArgs));
        }

        /// <summary>
        /// Removes the first event from the list.
        /// </summary>
        /// <returns>A key value pair containing the event aguments and the source of the event.</returns>
        internal KeyValuePair<IEventInvocator, System.EventArgs> RemoveFirstEvent()
        {
            // The caller must check IsEmpty first, because First is null on an empty list and this
            // line would throw.
            KeyValuePair<IEventInvocator, System.EventArgs> current = InvocatorsAndEventsArgsList.First.Value;
            InvocatorsAndEventsArgsList.RemoveFirst();
            return current;
        }

        internal bool IsEmpty()
        {
            return InvocatorsAndEventsArgsList.Count == 0;
        }

        internal void Clear()
        {
            // Drops whatever is left when delivery stops on a handler exception, so the queue is
            // never reused half-drained.
            InvocatorsAndEventsArgsList.Clear();
        }
	}
}
