/*
 * Lists the effective path of each binding on an action, one string per binding in binding order;
 * an action with no bindings yields an empty array.
 */
using UnityEngine.InputSystem;

namespace CyroRia.PlayerInput
{
	public static class InputActionExtensions
	{
		public static string[] GetBindings(this InputAction action, Device device)
		{
			string[] output;

			var bindings = action.bindings;
			output = new string[bindings.Count];

			if(bindings.Count > 0)
				action.GetBindingDisplayString(0, out var deviceLayout, out var controlPath);

			for(var bindingIndex = 0; bindingIndex < bindings.Count; bindingIndex++)
			{
				output[bindingIndex] = action.bindings[bindingIndex].effectivePath;
			}

			return output;
		}
	}
}
