using System.Collections.Generic;

namespace BrataRen.CityMerge.Tutorial
{
	/// <summary>
	/// The tutorial context, this is a list of triggers that have occured and are possibly active.
	/// </summary>
	public class TutorialContext
	{
		/// <summary>
		/// The event handler type used by <see cref="OnTriggerAdd"/> and <see cref="OnTriggerRemove"/>.
		/// </summary>
		/// <param name="triggerName">The trigger name.</param>
		public delegate void UpdateHandler(string triggerName);
		
		/// <summary>
		/// Changing this set directly raises no events.
		/// </summary>
		public readonly HashSet<string> activeTriggers = new HashSet<string>();

		/// <summary>
		/// Called when a trigger is added.
		/// </summary>
		public event UpdateHandler OnTriggerAdd;

		/// <summary>
		/// Called when a trigger is removed.
		/// </summary>
		public event UpdateHandler OnTriggerRemove;
		
		/// <summary>
		/// Determines if the context has the specified trigger.
		/// </summary>
		/// <param name="triggerName">The trigger name to find.</param>
		/// <returns>Returns true if the context already contains this trigger, false otherwise.</returns>
		public bool HasTrigger(string triggerName)
		{
			return activeTriggers.Contains(triggerName);
		}

		/// <summary>
		/// Adds the specified trigger. This will trigger <see cref="OnTriggerAdd"/> event.
		/// </summary>
		/// <param name="triggerName">The trigger name.</param>
		public void AddTrigger(string triggerName)
		{
			activeTriggers.Add(triggerName);
			// The event fires even when the trigger was already present, since the return value of
			// Add is ignored. It fires after the set is updated, so handlers see HasTrigger return
			// true.
			OnTriggerAdd?.Invoke(triggerName);
		}

		/// <summary>
		/// Removes the specified trigger. This will trigger <see cref="OnTriggerRemove"/> event.
		/// </summary>
		/// <param name="triggerName">The trigger name.</param>
		public void RemoveTrigger(string triggerName)
		{
			activeTriggers.Remove(triggerName);
			// This also fires when the trigger was never present. Handlers run after removal.
			OnTriggerRemove?.Invoke(triggerName);
		}
	}
}
