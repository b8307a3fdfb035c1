// Stand-in for the Input System's interactive rebinding: a started operation waits until the host hands it a control path (InputSystem.CompletePendingRebind).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public sealed class RebindingOperation : IDisposable
        {
            internal static RebindingOperation Pending;

            private readonly InputAction _action;
            private readonly int _bindingIndex;
            private readonly List<string> _excluded = new List<string>();
            private string _canceler;
            private Action<RebindingOperation> _onComplete, _onCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                _action = action;
                _bindingIndex = bindingIndex;
            }

            public bool started { get; private set; }

            public RebindingOperation WithControlsExcluding(string path) { _excluded.Add(path); return this; }
            public RebindingOperation WithCancelingThrough(string path) { _canceler = path; return this; }   // one canceling path: a later call replaces it
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { _onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { _onCancel = callback; return this; }

            /// <summary>
            /// Unlike Unity, where a started operation listens to device input, this stub only
            /// becomes the one pending operation; a later Start replaces it, and only
            /// InputSystem.CompletePendingRebind can complete it.
            /// </summary>
            public RebindingOperation Start()
            {
                started = true;
                Pending = this;
                return this;
            }

            public void Cancel()
            {
                if (!Finish()) return;
                _onCancel?.Invoke(this);
            }

            public void Dispose() => Finish();

            private bool Finish()
            {
                if (!started) return false;
                started = false;
                if (Pending == this) Pending = null;
                return true;
            }

            /// <summary>A canceling path cancels, an excluded one is ignored (false: still waiting), any other is bound.</summary>
            internal bool Offer(string path)
            {
                if (_canceler != null && Matches(_canceler, path)) { Cancel(); return true; }
                if (_excluded.Exists(p => Matches(p, path))) return false;
                Finish();
                _action.ApplyBindingOverride(_bindingIndex < 0 ? 0 : _bindingIndex, path);
                _onComplete?.Invoke(this);
                return true;
            }

            // "<Gamepad>" covers every gamepad control; a bare "Mouse" covers "<Mouse>/...".
            private static bool Matches(string pattern, string path)
            {
                if (!pattern.StartsWith("<")) pattern = "<" + pattern + ">";
                return string.Equals(path, pattern, StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith(pattern + "/", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
