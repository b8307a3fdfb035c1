/*
 * Counts amounts reported for a prophecy card within a sliding window of TimeInSeconds and reports
 * when the window's total reaches TargetAmount. IncrementRepetitions turns each such success into
 * one step of prophecy progress and returns true once Repetitions successes have occurred.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyroRia.ProphecyCards
{
    public class S_TimedProphecyProgress
    {
        public ProphecyCardType CardID;
        public TimedProphecyEventType Type;
        public int TargetAmount;
        public int TimeInSeconds;
        public int Repetitions;
        private Queue<TimedProphecyData> eventTicks;
        private int _repetitionsDone;
        
        public S_TimedProphecyProgress(ProphecyCardType cardID, TimedProphecyEventType type, int targetAmount, int timeInSeconds, int repetitions)
        {
            this.CardID = cardID;
            this.Type = type;
            this.TargetAmount = targetAmount;
            this.TimeInSeconds = timeInSeconds;
            this.Repetitions = repetitions;
            this.eventTicks = new Queue<TimedProphecyData>();
        }
        
        public bool Increment(int amount)
        {
            float min = Time.time - TimeInSeconds;
            // Older entries are dropped before the new one is added; an entry exactly at the edge
            // stays. Example: target 3, window 10 s, amounts of 1 at 0, 4 and 11 s. At 11 s the 0
            // s entry goes and the sum is 2, so the result is false.
            while(eventTicks.Count > 0 && eventTicks.Peek().Time < min)
            {
                eventTicks.Dequeue();
            }
            eventTicks.Enqueue(new TimedProphecyData
            {
                Time = Time.time,
                Amount = amount
            });
            if(Sum() >= TargetAmount) return true;
            return false;
        }
        
        public bool IncrementRepetitions(int amount)
        {
            if(Increment(amount))
            {
                S_AccountManager.IncrementProphecy(CardID, 1);
                _repetitionsDone++;
                // Cleared so the next repetition must gather its full target again; otherwise
                // later calls would succeed at once while those entries stayed in the window.
                eventTicks.Clear();
                if(_repetitionsDone >= Repetitions)
                    return true;
                return false;
            }
            return false;
        }
        
        private int Sum()
        {
            int result = 0;
            foreach (var pair in eventTicks)
            {
                result += pair.Amount;
            }

            return result;
        }
        
        public struct TimedProphecyData
        {
            public float Time;
            public int Amount;
            public int Repetitions;
        }
    }
}
