/*
 * Shows lines from a pool above a target, one after another. After a delay taken from _waitDelay,
 * a bark is picked and shown in a free floating bark display, and the coroutine starts itself
 * again. Stop halts the loop and hides the current bark; Resume starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.UI;
using UnityEngine;

namespace CyroRia.NPC {
    public class S_TimedBarks : MonoBehaviour {
        [SerializeField] private string[] _barksPool;
        [SerializeField] private FloatRange _waitDelay;
        [SerializeField] private Transform _targetTransform;
        [SerializeField] private float _showRotation = 270.0f;
        private string _lastShownDisplay;
        private List<string> _availableBarks;

        private Coroutine _runningC;
        private S_UI_DialogueBark _barkDisplay;
        private void Start() {
            _availableBarks = new List<string>(_barksPool);
            // With an empty pool the component removes itself, so no loop ever runs.
            if (_barksPool.Length != 0) {
                _runningC = StartCoroutine(BarkIE());
            } else {
                Destroy(this);
            }
        }

        private IEnumerator BarkIE() {
            yield return new WaitForSeconds(_waitDelay.ValueInRange);
            // The shown bark is taken out of the pool and the previous one is put back, so the
            // same bark never shows twice in a row. A pool of one repeats its only bark.
            var randomBark = _availableBarks.Count > 0 ? _availableBarks.GetRandomItemAndRemove() : _lastShownDisplay;
            if (!string.IsNullOrEmpty(_lastShownDisplay)) {
                _availableBarks.Add(_lastShownDisplay);
            }
            _barkDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableBark();

            _barkDisplay.Init(_targetTransform, randomBark, _showRotation);
            _lastShownDisplay = randomBark;
            // Each pass starts a new coroutine instead of looping, and stores it so that Stop
            // halts the most recent one.
            _runningC = StartCoroutine(BarkIE());
        }

        public void Stop() {
            if (_runningC != null) {
                StopCoroutine(_runningC);
            }

            if (_barkDisplay != null) {
                _barkDisplay.Hide();
            }
        }

        /// <summary>
        /// Starts a new loop that begins with a full wait. The stored reference is overwritten, so
        /// Resume relies on Stop having ended the previous loop.
        /// </summary>
        public void Resume() {
            _runningC = StartCoroutine(BarkIE());
        }
    }
}
