/*
 * A countdown dial for gadgets. StartCountdown works from Idle only: it plays a sound and loads a
 * time chosen by speed. Update then counts down by one per call to Complete, holds Complete for
 * one call, and refills by ResetRate per call back to Idle. Every Update call sets the sprite
 * rotation from the time left, and SetComplete jumps straight to Complete.
 */
using System;

namespace TelraNix.Bastille.Actors.Gadgets
{
    class Ticker
    {
        private int _tickerTimer;
        private readonly int ResetRate;
        private TickerStates _tickerState;

        /// <summary>
        /// The constructor replaces this 60 with the time for the given speed.
        /// </summary>
        private readonly int TickerTime = 60;
        private readonly int ResetTime = 12;

        public readonly Sprite Sprite;

        public Ticker(Actor hostActor, MoveSpeeds speed, Sprite sprite)
        {
            Sprite = sprite;
            Sprite.RotationFine = true;
            Sprite.Layer = SpriteLayers.Tickers;

            TickerTime = GetTimeFromSpeed(speed);
            // Normal gives 120 / 12 + 1 = 11, so refilling from 0 takes 11 calls. The + 1 makes
            // VeryFast 10 / 12 + 1 = 1 instead of 0, so resetting still ends.
            ResetRate = TickerTime / ResetTime + 1;
            _tickerState = TickerStates.Idle;
        }

        private int GetTimeFromSpeed(MoveSpeeds speed)
        {
            switch (speed)
            {
                case MoveSpeeds.VerySlow:
                    return 300;
                case MoveSpeeds.Slow:
                    return 180;
                case MoveSpeeds.Normal:
                    return 120;
                case MoveSpeeds.Fast:
                    return 60;
                case MoveSpeeds.VeryFast:
                    return 10;
                default:
                    throw new System.InvalidOperationException();
            }
        }

        public bool IsIdle { get { return _tickerState == TickerStates.Idle; } }
        public bool IsComplete { get { return _tickerState == TickerStates.Complete; } }

        public void StartCountdown()
        {
            if (_tickerState == TickerStates.Idle)
            {
                SoundEffects.TimerStart.Play();
                _tickerState = TickerStates.TickingDown;
                _tickerTimer = TickerTime;
            }
        }

        public void SetComplete()
        {
            _tickerState = TickerStates.Complete;
            _tickerTimer = 0;
        }

        public void Update()
        {
            switch (_tickerState)
            {
                case TickerStates.Idle:
                    break;
                case TickerStates.TickingDown:
                    _tickerTimer--;
                    // The test is below zero, not at zero, so a countdown from 60 reaches Complete
                    // on the 61st call.
                    if (_tickerTimer < 0)
                    {
                        _tickerState = TickerStates.Complete;
                        _tickerTimer = 0;
                    }
                    break;
                // IsComplete stays true only until the next Update.
                case TickerStates.Complete:
                    _tickerState = TickerStates.Resetting;
                    break;
                case TickerStates.Resetting:
                    _tickerTimer += ResetRate;
                    if (_tickerTimer >= TickerTime)
                    {
                        _tickerTimer = TickerTime;
                        _tickerState = TickerStates.Idle;
                    }
                    break;
            }
            Sprite.SetPercentRotation(CurrentTickerRotation);
        }

        float CurrentTickerRotation
        {
            get
            {
                // A full timer gives 0, an empty one gives 0.5, and 60 of 120 gives 0.25. Before
                // any countdown the timer is 0, so the value reads 0.5.
                float percentTicked = ((float)_tickerTimer / (float)TickerTime);
                return (0.5f - percentTicked / 2);
            }
        }

        public override string ToString()
        {
            return "Ticker State: " + _tickerState + ", " + _tickerTimer;
        }

        private enum TickerStates
        {
            Idle,
            TickingDown,
            Complete,
            Resetting
        }
    }
}
