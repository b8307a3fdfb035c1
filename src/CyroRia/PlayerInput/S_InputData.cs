/*
 * Lets the player rebind controls and keeps the resulting binding overrides on disk. StartRebind
 * checks the action and index, then hands off to DoRebind, which runs an interactive rebind on a
 * disabled action and chains through composite parts. When a rebind completes,
 * CheckDuplicateBindings swaps any clashing binding in the Player map back to the old path.
 * SaveBindingOverride then mirrors the overrides into the inputData list and rewrites the binary
 * file. LoadBindingOverride reads that file back into inputData and applies its entries to one
 * action. The rebind operation field, the list and the file path are shared by these methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FMODUnity;
using PlayerInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputActionRebindingExtensions;

namespace CyroRia.PlayerInput
{
    [Serializable]
    public class S_InputData
    {
        /// <summary>
        /// Holds the first instance constructed; later constructions leave it unchanged.
        /// </summary>
        private static S_InputData instance;

        private S_PlayerInputActions playerActions;
        
        /// <summary>
        /// In-memory mirror of the saved overrides, one entry per action name and binding index;
        /// SaveBindingOverride writes the whole list out and LoadBindingOverride replaces it from
        /// the file.
        /// </summary>
        private List<InputData> inputData;
        
        /// <summary>
        /// Fired after a rebind completes or an override is removed, but not when a rebind is
        /// cancelled.
        /// </summary>
        private UnityEvent onActionChanged;

        /// <summary>
        /// Resolved once when the type is first used; every save, load and delete goes through this
        /// single file.
        /// </summary>
        private static string InputDataPath = Path.Combine(Application.persistentDataPath, "input_data.idat");
        
        /// <summary>
        /// The last operation started by DoRebind; StartRebind and CancelRebind use it to stop a
        /// rebind that is still running.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation rebindingOperation;
        
        public event Action rebindComplete;
        
        public event Action rebindCanceled;
        
        /// <summary>
        /// Raised just before the operation starts, with the action and the index being rebound;
        /// for a composite this is the part's index, not the head's.
        /// </summary>
        public event Action<InputAction, int> rebindStarted;

        public S_InputData(S_PlayerInputActions playerActions)
        {
            if (instance == null)
            {
                instance = this;
            }
            this.playerActions = playerActions;
            inputData = new List<InputData>();
            onActionChanged = new UnityEvent();
        }

        /// <summary>
        /// Starts an interactive rebind for one binding and cancels any rebind already running. An
        /// index past the end of the bindings, or a missing action, only logs a warning. When the
        /// index points at a composite head, the rebind starts on the very next binding, and only if
        /// that binding is a part of the composite.
        /// </summary>
        public void StartRebind(S_InputBindings_Keyboard bindingElement, string actionName, int bindingIndex, TextMeshProUGUI statusText, bool excludeMouse, Device requiredDevice)
        {
            InputAction action = playerActions.asset.FindAction(actionName);
            
            //cancel if already rebinding
            if (rebindingOperation != null)
            {
                rebindingOperation.Cancel();
            }
            
            if (action == null || action.bindings.Count <= bindingIndex)
            {
                Debug.LogWarning("Couldn't find action or binding.");
                return;
            }

            if (action.bindings[bindingIndex].isComposite)
            {
                // Example: a head at index 2 with parts at 3 to 6 starts the rebind at 3 with
                // allCompositeParts set, and each completion moves on to 4, then 5, then 6.
                var nextCompositeIndex = bindingIndex + 1;
                if (nextCompositeIndex < action.bindings.Count && action.bindings[nextCompositeIndex].isPartOfComposite)
                    DoRebind(bindingElement, actionName, action, nextCompositeIndex, statusText, true, excludeMouse, requiredDevice);
            }
            else
            {
                DoRebind(bindingElement, actionName, action, bindingIndex, statusText, false, excludeMouse, requiredDevice);
            }
        }

        /// <summary>
        /// Runs one interactive rebind. The action stays disabled until the operation completes or
        /// cancels, and both callbacks re-enable it. With allCompositeParts set, a completed rebind
        /// chains straight into the next binding while that binding is still a part of the composite.
        /// </summary>
        public void DoRebind(S_InputBindings_Keyboard bindingElement, string actionName, InputAction actionToRebind, int bindingIndex, TextMeshProUGUI statusText, bool allCompositeParts, bool excludeMouse, Device requiredDevice)
        {
            if (actionToRebind == null || bindingIndex < 0)
                return;
            
            statusText.text = "Waiting on input...";
            InputBinding binding = actionToRebind.bindings[bindingIndex];
            // The effective path before this rebind, override first, kept so
            // CheckDuplicateBindings can hand it to any other binding that already uses the new
            // path.
            string oldPath = binding.overridePath ?? binding.path;
            
            // Disable the action to rebind -- Rebinding is only allowed when an action is disabled.
            actionToRebind.Disable();
            
            // Every option added below goes onto this same operation before Start is called.
            var rebinding = actionToRebind.PerformInteractiveRebinding(bindingIndex);
            rebindingOperation = rebinding;

            rebinding.OnComplete(operation =>
            {
                // The operation is released first, then the action is enabled again because it was
                // disabled for the rebind.
                operation.Dispose();
                actionToRebind.Enable();
                
                // The next part's rebind is set up and started here, before the duplicate check
                // and the save for the current part run.
                if (allCompositeParts)
                {
                    var nextBindingIndex = bindingIndex + 1;
                    if (nextBindingIndex < actionToRebind.bindings.Count && actionToRebind.bindings[nextBindingIndex].isPartOfComposite)
                        DoRebind(bindingElement, actionName, actionToRebind, nextBindingIndex, statusText, true, excludeMouse, requiredDevice);
                }
                // Always searches the Player map, whichever map this action belongs to.
                CheckDuplicateBindings(actionToRebind, bindingIndex, "Player", oldPath);
                
                SaveBindingOverride(actionToRebind);
                rebindComplete?.Invoke();
                onActionChanged.Invoke();
            });
            
            rebinding.OnCancel(
                operation =>
                {
                    actionToRebind.Enable();
                    operation.Dispose();
                    
                    // Only the UI element is refreshed here; the override file and OnActionChanged
                    // are left alone.
                    rebindCanceled.Invoke();
                    
                    bindingElement.UpdateUI();
                });
            
            // Keyboard rebinds never accept gamepad controls or the arrow keys; excludeMouse
            // further rejects the mouse and its position, delta, scroll and left and right
            // buttons.
            if (requiredDevice == Device.Keyboard)
            {
                rebinding.WithControlsExcluding("<Gamepad>");
                
                rebinding.WithControlsExcluding("<Keyboard>/leftArrow");
                rebinding.WithControlsExcluding("<Keyboard>/rightArrow");
                rebinding.WithControlsExcluding("<Keyboard>/upArrow");
                rebinding.WithControlsExcluding("<Keyboard>/downArrow");
                
                if (excludeMouse)
                {
                    rebinding.WithControlsExcluding("Mouse");
                    rebinding.WithControlsExcluding("<Mouse>/position");
                    rebinding.WithControlsExcluding("<Mouse>/delta");
                    rebinding.WithControlsExcluding("<Mouse>/scroll");
                    rebinding.WithControlsExcluding("<Mouse>/leftButton");
                    rebinding.WithControlsExcluding("<Mouse>/rightButton");
                }
            }
            else if (requiredDevice == Device.GamePad)
            {
                // Gamepad rebinds reject every keyboard and mouse control, so only gamepad input
                // can finish them.
                rebinding.WithControlsExcluding("Keyboard");

                rebinding.WithControlsExcluding("Mouse");
            }
            

            // The control that cancels the rebinding, so it cannot be bound here. An operation
            // keeps one such path: the gamepad's east (circle) button for gamepad rebinds, escape
            // otherwise.
            if (requiredDevice == Device.GamePad)
                rebinding.WithCancelingThrough("<Gamepad>/buttonEast");
            else
                rebinding.WithCancelingThrough("<Keyboard>/escape");

            // Listeners are told about the rebind before Start is called.
            rebindStarted?.Invoke(actionToRebind, bindingIndex);
            rebinding.Start();
        }

        /// <summary>
        /// Makes the new path unique within the target map by swapping. Each other binding whose
        /// effective path equals the new one gets the rebound binding's old path, and the rebound
        /// binding keeps the new path. Example: if action A moves from path P to Q and action B
        /// already used Q, B is overridden to P. For composites, only the parts are compared, never
        /// the head. Every changed action is saved at once.
        /// </summary>
        private void CheckDuplicateBindings(InputAction actionToRebind, int bindingIndex, string targetActionMapName, string oldBindingPath)
        {
            var bind = actionToRebind.bindings[bindingIndex];
            var newBindingPath = bind.overridePath ?? bind.path;
            
            // The map is looked up by name in the asset that owns this action; if it is missing,
            // an error is logged and no other binding is changed.
            var targetActionMap = actionToRebind.actionMap.asset.FindActionMap(targetActionMapName);

            if (targetActionMap == null)
            {
                Debug.LogError($"Action map '{targetActionMapName}' not found!");
                return;
            }

            // Correctly initialize the list with explicit types
            var actionsToUpdate = new List<(InputAction action, int bindingIndex, string newPath, string oldPath)>();

            foreach (var action in targetActionMap.actions)
            {
                for (int i = 0; i < action.bindings.Count; i++)
                {
                    var b = action.bindings[i];
                    var bindingPath = b.overridePath ?? b.path;

                    // Skip the target binding
                    if (action == actionToRebind && i == bindingIndex)
                        continue;

                    // Check composite bindings
                    if (b.isComposite)
                    {
                        // Walks the parts that follow the head until it reaches a binding that is
                        // not a part. A part matches when its path equals the new path; a part at
                        // the rebound index is skipped.
                        int nextBindingIndex = i + 1;
                        while (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
                        {
                            var next = action.bindings[nextBindingIndex];
                            var nextPath = next.overridePath ?? next.path;
                            
                            if (newBindingPath != nextPath || i == bindingIndex || nextBindingIndex == bindingIndex)
                            {
                                nextBindingIndex++;
                                continue;
                            };
                            
                            actionsToUpdate.Add((action, nextBindingIndex, newBindingPath, bindingPath));
                            nextBindingIndex++;
                        }
                    }
                    else if (newBindingPath == bindingPath)
                    {
                        // Composite parts are not heads, so the outer loop also reaches them here.
                        // A matching part can therefore be listed twice, and both entries apply
                        // the same old path.
                        actionsToUpdate.Add((action, i, newBindingPath, bindingPath));
                    }
                }
            }

            // Apply updates after iteration
            foreach (var (action, index, newPath, oldPath) in actionsToUpdate)
            {
                // Each listed binding gets the rebound binding's old path rather than its own
                // previous one, which is what turns the change into a swap.
                action.ApplyBindingOverride(index, oldBindingPath);
                Debug.Log($"Updated {action.name} binding index {index} from {oldPath} to {oldBindingPath}");
                SaveBindingOverride(action);
            }
            
            
            
            // Applies the new path to the rebound binding again after the swaps and saves it.
            actionToRebind.ApplyBindingOverride(bindingIndex, newBindingPath);
            Debug.Log($"Applied new binding to {actionToRebind.name}: {newBindingPath}");
            SaveBindingOverride(actionToRebind);
        }

        /// <summary>
        /// Only an operation that has started is cancelled; with no operation, or one that never
        /// started, nothing happens.
        /// </summary>
        public void CancelRebind()
        {
            if (rebindingOperation == null)
                return;
            if(rebindingOperation is { started: true })
                rebindingOperation.Cancel();
        }

        /// <summary>
        /// Creates an action set if none was given, then asks the named action for its display text
        /// at that index.
        /// </summary>
        public string GetBindingDisplayString(string actionName, int bindingIndex)
        {
            if(playerActions == null)
                playerActions = new S_PlayerInputActions();
            
            return playerActions.asset.FindAction(actionName).GetBindingDisplayString(bindingIndex);
        }

        public void RemoveBindingOverride(string actionName, int bindingIndex)
        {
            InputAction action = playerActions.asset.FindAction(actionName);

            if (action == null || action.bindings.Count <= bindingIndex)
            {
                Debug.LogWarning("Could not find action or binding.");
                return;
            }
            
            // For a composite head, overrides are removed from it and from each following binding
            // while that binding is still a part of the composite.
            if (action.bindings[bindingIndex].isComposite)
            {
                // Example: with a head at 3, parts at 4 to 7 and a plain binding at 8, the
                // overrides at 3 through 7 are removed and 8 keeps its own.
                for (int i = bindingIndex; i < action.bindings.Count && (i == bindingIndex || action.bindings[i].isPartOfComposite); ++i)
                    action.RemoveBindingOverride(i);
            }
            else
                action.RemoveBindingOverride(bindingIndex);
            
            SaveBindingOverride(action);
            onActionChanged.Invoke();
        }

        /// <summary>
        /// Copies every non-empty override of the action into inputData, updating an entry that
        /// matches on name and index or adding a new one, drops the entry of a binding with no
        /// override (one that was reset), and then rewrites the whole file.
        /// </summary>
        private void SaveBindingOverride(InputAction action)
        {
            if (inputData == null)
                return;

            for (int i = 0; i < action.bindings.Count; ++i)
            {
                string bindingOverride = action.bindings[i].overridePath;

                
                // Null and empty both count as no override. Entries are keyed by action name and
                // index, so actions with the same name in different maps share entries.
                if (!string.IsNullOrEmpty(bindingOverride))
                {
                    // Look for an existing entry with the same action and index
                    var existingData = inputData.Find(data => data.Action == action.name && data.Index == i);

                    if (existingData != null)
                    {
                        // Update existing entry
                        
                        existingData.Path = bindingOverride;
                    }
                    else
                    {
                        // Add new entry
                        inputData.Add(new InputData(action.name, bindingOverride, i));
                    }
                }
                else
                {
                    inputData.RemoveAll(data => data.Action == action.name && data.Index == i);
                }
                
            }

            // Serialize the updated list
            using (FileStream fileStream = new FileStream(InputDataPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                writer.Write(inputData.Count);
                foreach (var data in inputData)
                {
                    // A null name or path is written as an empty string, so it comes back as
                    // empty.
                    writer.Write(data.Action ?? string.Empty);
                    writer.Write(data.Path ?? string.Empty);
                    writer.Write(data.Index);
                }
            }
        }
        
        /// <summary>
        /// Reloads the whole file into inputData on every call, replacing what the list held. Only
        /// entries for this action with an index inside its bindings are applied; the rest stay in
        /// the list for later saves. The action is enabled afterwards even if it was disabled
        /// before.
        /// </summary>
        public void LoadBindingOverride(string actionName)
        {
            if(playerActions == null)
                playerActions = new S_PlayerInputActions();
            
            if (string.IsNullOrEmpty(actionName))
            {
                return;
            }
            
            var action = playerActions.asset.FindAction(actionName);

            if (action == null)
            {
                Debug.LogWarning($"Action '{actionName}' not found.");
                return;
            }

            action.Disable();
            
            inputData = LoadInputData();

            foreach (var data in inputData)
            {
                
                if (data.Action == actionName && data.Index >= 0)
                {
                    if (data.Index < action.bindings.Count)
                    {
                        
                        Debug.Log($"Applying override to action: {actionName}, index: {data.Index}, path: {data.Path}");
                        action.ApplyBindingOverride(data.Index, data.Path);
                    }
                }
            }

            action.Enable();
        }
        
        /// <summary>
        /// Entries go into a temporary list that replaces the result only after every entry has
        /// been read. A file that fails part way therefore yields an empty list, and the file is
        /// deleted.
        /// </summary>
        private List<InputData> LoadInputData()
        {
            var loadedInputData = new List<InputData>();

            if (File.Exists(InputDataPath))
            {
                try
                {
                    using (FileStream fs = File.Open(InputDataPath, FileMode.Open))
                    using (BinaryReader reader = new BinaryReader(fs))
                    {
                        var readData = new List<InputData>();
                        int count = reader.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            string action = reader.ReadString();
                            string path = reader.ReadString();
                            int index = reader.ReadInt32();
                            readData.Add(new InputData(action, path, index));
                        }
                        loadedInputData = readData;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error loading input data: {e}");
                    
                    //delete corrupted save data
                    DeleteInputData();
                }
            }

            return loadedInputData;
        }

        public void DeleteInputData()
        {
            DeleteInputDataSilent();
        }

        /// <summary>
        /// Static, so the save can be removed without an instance; a missing file is ignored.
        /// </summary>
        public static void DeleteInputDataSilent()
        {
            if (File.Exists(InputDataPath))
            {
                File.Delete(InputDataPath);
            }
        }

        public UnityEvent OnActionChanged => onActionChanged;
    }
    
    /// <summary>
    /// One saved override: the action name, the override path and the binding index, where name
    /// plus index identify the entry.
    /// </summary>
    [Serializable]
    public class InputData
    {
        private string action;
        
        private string path;
        
        private int index;

        public InputData(string action, string path, int index)
        {
            this.action = action;
            this.path = path;
            this.index = index;
        }

        public string Action
        {
            get => action;
            set => action = value;
        }

        public string Path
        {
            get => path;
            set => path = value;
        }

        public int Index
        {
            get => index;
            set => index = value;
        }
    }
}
