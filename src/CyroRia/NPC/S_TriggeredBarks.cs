/*
 * Plays a fixed sequence of barks once it is triggered. StartBarks begins the loop at most once
 * per component, and not at all if the blocking consequence already exists. Each pass shows the
 * current bark, moves the index forward, waits a delay taken from _waitBetweenBarks, and starts
 * itself again. Stop halts the loop and hides the bark. Because _alreadyStarted stays true,
 * nothing in this class can start the loop again.
 */
using System.Collections;
using System.Collections.Generic;
using CyroRia.UI;
using UnityEngine;

namespace CyroRia.NPC {
    public class S_TriggeredBarks : MonoBehaviour {
        [SerializeField] private string[] _barks;
        [SerializeField] private FloatRange _waitBetweenBarks;
        [SerializeField] private Transform _targetTransform;
        [SerializeField] private float _showRotation = 270.0f;
        [SerializeField] private string _blockingConsequence;

        private int _currentBarkIndex;
        
        private Coroutine _runningC;
        private S_UI_DialogueBark _barkDisplay;

        private bool _alreadyStarted;

        public void StartBarks() {
            if (_alreadyStarted) {
                return;
            }
            // The flag is set before the consequence check, so a call blocked by the consequence
            // still uses up the single start.
            _alreadyStarted = true;
            // An empty _blockingConsequence skips the check.
            if (_blockingConsequence != string.Empty && S_AccountManager.ConsequenceExists(_blockingConsequence)) {
                return;
            }

            if (_runningC != null) {
                return;
            }
            _runningC = StartCoroutine(BarkIE());
        }

        private IEnumerator BarkIE() {
            var bark = _barks[_currentBarkIndex];
            _barkDisplay = S_UI_FloatingDisplaysController.GetFirstAvailableBark();

            _barkDisplay.Init(_targetTransform, bark, _showRotation);

            // The index stops at the last bark. With 3 barks, the order is 0, 1, 2, 2, 2…, so the
            // last line repeats.
            _currentBarkIndex++;
            if (_currentBarkIndex >= _barks.Length) {
                _currentBarkIndex--;
            }
            yield return new WaitForSeconds(_waitBetweenBarks.ValueInRange);
            // Stored so that Stop halts the most recently started coroutine.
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
    }
}
