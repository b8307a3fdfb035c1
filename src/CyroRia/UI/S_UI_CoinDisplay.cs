/*
 * Keeps the on-screen coin counter in step with a target amount. SetAmount can jump straight to a
 * value, drop the shown amount at once when gold is spent, or record a higher target with a "+N"
 * label and a per-coin delay. StartAdding then runs a chain of coroutines that adds one coin per
 * tick until the target is reached. CheckState compares the shown amount with the world's coin
 * amount and passes any difference to SetAmount. Animator triggers signal spending, gaining and
 * not having enough gold.
 */
using CyroRia.World;
using System.Collections;
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CoinDisplay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _coinAmountText;
        [SerializeField] private TextMeshProUGUI _goldAddedText;
        [SerializeField] private Animator _anim;

        /// <summary>
        /// _currentAmount is the value the text shows, and _desiredAmount is the target the
        /// counting coroutine climbs toward.
        /// </summary>
        private int _currentAmount;
        private int _desiredAmount;
        private Coroutine _countingIE;
        /// <summary>
        /// Seconds between counting steps, set by SetAmount whenever the amount rises.
        /// </summary>
        private float tickInterval;

        public void SetAmount(int amount, bool instant)
        {
            if (instant)
            {
                _currentAmount = amount;
                UpdateTextAmount();
                return;
            }

            // Spending is shown at once, with no count-down.
            if (amount < _currentAmount)
            {
                // The trigger fires only if the parameter is not already set, so a repeated call
                // does not queue it again.
                if (!_anim.GetBool("Spent"))
                {
                    _anim.SetTrigger("Spent");
                }
                _currentAmount = amount;
                UpdateTextAmount();
            }
            else if (amount > _currentAmount)
            {
                if (!_anim.GetBool("Gained"))
                {
                    _anim.SetTrigger("Gained");
                }
                _desiredAmount = amount;
                _goldAddedText.text = "+" + (_desiredAmount - _currentAmount).ToString();
                // Spreads the count over about 0.6 seconds, but never waits more than 0.1 s per
                // coin. Gaining 3 gives min(0.1, 0.2) = 0.1 s per coin, while gaining 60 gives
                // 0.01 s. Counting does not start here; StartAdding begins it.
                tickInterval = Mathf.Min(0.1f, 0.6f / (_desiredAmount - _currentAmount));
            }
            else
            {
                // When the amounts are equal, this only syncs the target and refreshes the text.
                _desiredAmount = amount;
                UpdateTextAmount();
            }
        }

        public void FlashNotEnoughGold()
        {
            if (!_anim.GetBool("NotEnough"))
            {
                _anim.SetTrigger("NotEnough");
            }
        }

        public void CheckState()
        {
            if (_currentAmount != S_WorldManager.WorldData.GetCoinAmount())
            {
                SetAmount(S_WorldManager.WorldData.GetCoinAmount(), false);
            }
        }

        public void StartAdding()
        {
            // Stopping the stored handle first keeps only one counting chain running.
            if (_countingIE != null)
            {
                StopCoroutine(_countingIE);
            }
            _countingIE = StartCoroutine(CountingIE());
        }

        private IEnumerator CountingIE()
        {
            // A realtime wait keeps counting even while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(tickInterval);
            if (_currentAmount < _desiredAmount)
                _currentAmount++;
            UpdateTextAmount();
            if (_currentAmount < _desiredAmount)
            {
                // Each tick starts a fresh coroutine rather than looping, and stores its handle so
                // StartAdding can stop the latest one.
                _countingIE = StartCoroutine(CountingIE());
            }
            else
            {
                _countingIE = null;
            }
        }

        private void UpdateTextAmount()
        {
            _coinAmountText.text = _currentAmount.ToPriceString();
        }
    } 
}
